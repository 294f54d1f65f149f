/*
 * Grid button that forwards each press to Game and plays a short glow animation over the pressed
 * button and the earlier buttons in its row and column. The animation state is static and shared
 * by all buttons, so a new press stops the running animation, clears the old glows and restarts
 * with the new set. SetState paints a fixed colour scheme for each LightState value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Extensions.Coroutines;
using UnityEngine.EventSystems;

public class GameButton : MonoBehaviour, IPointerDownHandler
{
    public Vector2 ID;
    public Image glow;
    public Image image;

    /// <summary>
    /// Created on the first Animate call and reused after that; OnProgress is subscribed only at
    /// creation, so it is attached once.
    /// </summary>
    public static Interpolation anim;
    public static List<GameButton> targets = new List<GameButton>();

    public static void Animate(GameButton _target)
    {
        if (anim == null)
        {
            anim = new Interpolation(0.4f, 0f, 1f);
            anim.onProgress += OnProgress;
        }
        // Stops the running animation and makes the previous targets' glows transparent, so no
        // half-faded glow is left behind.
        anim.Stop();
        if (targets.Count > 0)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                targets[i].glow.color = new Color(1, 1, 1, 0);
            }
        }
        targets = new List<GameButton>();
        targets.Add(_target);
        // The pressed button is always first; the rest are buttons sharing ID.x with a smaller
        // ID.y or sharing ID.y with a smaller ID.x. For example, a press on (2,3) adds (2,0),
        // (2,1), (2,2), (0,3) and (1,3); the strict comparisons keep the pressed button from being
        // added twice.
        foreach (var item in Game.instance.buttons)
        {
            if (item.ID.x == _target.ID.x && item.ID.y < _target.ID.y)
            {
                targets.Add(item);
            }
            if (item.ID.y == _target.ID.y && item.ID.x < _target.ID.x)
            {
                targets.Add(item);
            }
        }
        anim.Start();
    }

    public static void OnProgress(Interpolation inter)
    {
        if (targets.Count > 0)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                if (i == 0)
                {
                    // The pressed button fades from opaque white to transparent, while the others
                    // fade from blue to transparent green.
                    targets[i].glow.color = Color.Lerp(Color.white, new Color(1, 1, 1, 0), inter.Linear);
                }
                else
                {
                    targets[i].glow.color = Color.Lerp(Color.blue, new Color(0, 1, 0, 0), inter.Linear);
                }
            }
        }
        // At the end the list is dropped, so the next Animate has no glows to reset.
        if (inter.Linear == 1f)
        {
            targets = new List<GameButton>();
        }
    }

    void Awake()
    {
        // Expects child objects named "Glow" and "Image" that carry Image components.
        glow = transform.Find("Glow").GetComponent<Image>();
        image = transform.Find("Image").GetComponent<Image>();
        glow.color = new Color(1, 1, 1, 0);
    }

    /// <summary>
    /// Hidden makes image and glow transparent; any state other than Highlighted, Hidden and
    /// Selected shows the green image with no glow.
    /// </summary>
    public void SetState(LightState _state)
    {
        if (_state == LightState.Highlighted)
        {
            glow.color = new Color(1, 1, 1, 1);
            image.color = new Color(0, 1, 0, 1);
        }
        else if (_state == LightState.Hidden)
        {
            image.color = new Color(0, 1, 0, 0);
            glow.color = new Color(0, 1, 0, 0);
        }
        else if (_state == LightState.Selected)
        {
            image.color = new Color(0, 1, 0, 1);
            glow.color = new Color(0, 0, 1, 1);
        }
        else
        {
            image.color = new Color(0, 1, 0, 1);
            glow.color = new Color(1, 1, 1, 0);
        }
    }
    
    public void OnPointerDown(Pointer.EventData e)
    {
		if(Game.canClick)
		{
			Animate(this);
		}
        // The press reaches Game even when canClick is false; only the animation depends on it.
        Game.instance.OnButtonClick(ID);
    }
	
	public void OnPointerDown(PointerEventData eventData)
	{
		if(Game.canClick)
		{
			Animate(this);
		}
        Game.instance.OnButtonClick(ID);
	}
}
