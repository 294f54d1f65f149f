/*
 * Makes a clickable light: a pointer press passes its ID and axis to Game.instance.OnLightClick,
 * and SetState colours its child Glow image transparent, green, red or blue by state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Coord : MonoBehaviour, IPointerDownHandler
{
	public int ID;
	public LightAxis axis;

	Image glow;

	void Awake()
	{
		glow = transform.Find("Glow").GetComponent<Image>();
	}

	public void SetState(LightState _state)
	{
		glow.enabled = true;
		if (_state == LightState.UnSelected)
		{
			glow.color = new Color(0f,0f,0f,0f);
		}
		else if (_state == LightState.Highlighted)
		{
			glow.color = new Color(0f,1f,0f,1f);
		}
		else if( _state == LightState.Error)
		{
			glow.color = new Color(1f,0f,0f,1f);
		}
		else if( _state == LightState.Selected)
		{
			glow.color = new Color(0f,0f,1f,1f);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		Game.instance.OnLightClick(ID, axis);
	}
}
