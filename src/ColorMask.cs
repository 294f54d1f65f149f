/*
 * Fades the whole screen to a solid colour and back, using one full-screen UI Image on a
 * persistent canvas that Init builds on first use. All state is static. Set starts an
 * Interpolation that lerps the image colour; when it stops, the image is left shown or hidden and
 * the callback runs. Set(Color) shows a colour at once, and Disable stops any fade and hides the
 * image. Starting a fade or setting a colour always stops the running fade first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using static Extensions.Coroutines;

public class ColorMask : MonoBehaviour
{
	static ColorMask instance = null;

	static  Canvas				maskCanvas = null;
	static  GraphicRaycaster	raycaster  = null;

	static Color onColor = new Color(0f,0f,0f,1f);
	static Color offColor = new Color(0f, 0f, 0f, 0f);


    public const float defaultTime = 0.3f;

    static Interpolation anim = null;
    

    /// <summary>
    /// The setter keeps the colour's RGB for both ends, with alpha 1 when on and 0 when off, so red
    /// at alpha 0.5 gives (1,0,0,1) and (1,0,0,0).
    /// </summary>
    public static Color MaskColor
    {
        get { return onColor; }
        set
        {
            onColor = value;
            offColor = value;

            onColor.a = 1f;
            offColor.a = 0f;
        }
    }
    

    static GameObject go;
    static Image image;

	/// <summary>
	/// Holds a sprite assigned before Init so that Init can apply it.
	/// </summary>
	static Sprite _sprite;
	
	public static Sprite MaskSprite 
	{ 
		get
		{
			if( image == null )
				return _sprite;
			
			return image.sprite;
		}
		
		set
		{
			_sprite = value;

			if( image != null )
				image.sprite = value;
		}
	}
	
	static Camera _camera;
	
	public static bool IsAnim
	{
		// True when no fade is running.
		get{ return anim == null; }
	}
	
	public static  Material ImageMaterial
	{
		get
		{
		    Init();

			if( image != null )
			   return image.material;
			
			return null;
		}
		
		set
		{
			Init();
			if( image != null )
			    image.material = value;
		}
	}
	
	public static Camera MainCamera
	{
		get{ return _camera; }
		
		set
		{
			_camera = value;
			
			if( maskCanvas != null )
			{
			     maskCanvas.worldCamera = _camera;
			
			     if( _camera != null )
			         maskCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			     else
			         maskCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
			}
		}
	}
	
	static void Init()
	{
		// Builds the canvas only when the instance or its GameObject is missing.
		if( instance != null && go != null )
			return;
		
		go = new GameObject("_COLOR_MASK");
		
		DontDestroyOnLoad(go);
		

		
		instance = go.AddComponent<ColorMask>();
		
		maskCanvas = go.AddComponent<Canvas>();
		
		raycaster  = go.AddComponent<GraphicRaycaster>();

		raycaster.ignoreReversedGraphics = false;
		
		maskCanvas.renderMode  = RenderMode.ScreenSpaceOverlay;
		// A sorting order of 29000 draws the mask above canvases with lower orders.
		maskCanvas.sortingOrder= 29000;
		
		GameObject maskContainer = new GameObject("_MASKk");
		maskContainer.transform.SetParent(maskCanvas.transform, false);
		
		image          = maskContainer.AddComponent<Image>();
		image.rectTransform.localScale = new Vector3(1f, 1f, 1f);
		// Stretched anchors with a zero sizeDelta make the image cover the whole canvas.
		image.rectTransform.anchorMin  = new Vector2(0f, 0f);
		image.rectTransform.anchorMax  = new Vector2(1f, 1f);
		image.rectTransform.anchoredPosition = new Vector2(0f, 0f);
		image.rectTransform.sizeDelta        = new Vector2(0f, 0f);
		image.color    = MaskColor;
		
		image.enabled = false;

        // The self-assignments push the stored camera and sprite, which may have been set before
        // Init, onto the new canvas and image.
        MainCamera  = MainCamera;
        MaskSprite  = MaskSprite;
	}

	
	public static void Set(bool _isActive, float _time = defaultTime, Action _onEnd = null)
	{
		Init();

        if (anim != null)
        {
            anim.Stop();
            anim = null;
        }

		image.enabled = true;
						
		Color _start = onColor;
		Color _end   = offColor;

		if (!_isActive)
		{
			// Fading out starts from the current colour, so an interrupted fade-in continues from
			// its present alpha down to 0.
			_start = image.color;
			_end = _start;
			_end.a = 0f;
		}

		if (_isActive)
		{
			// Fading in always starts fully transparent.
			_start = offColor; _end = onColor;
		}
			
		anim = new Interpolation(_time, 0f, 1f, false, instance, true);
		
		anim.onProgress += delegate(Interpolation sender) {
			
		    Debug.Log(sender.Linear);
			
			image.color = Color.Lerp( _start, _end, sender.Faster);
		};
		
		anim.onStop += delegate(Interpolation sender) {
			
			// After a fade out the image is disabled, so it no longer covers the screen.
			image.enabled = _isActive;
			
			image.color = _end;

            anim = null;
            
			if(_onEnd != null)
				_onEnd();
		};

		anim.Start();
	}

    /// <summary>
    /// Shows the colour immediately, with no fade and no callback.
    /// </summary>
    public static void Set(Color _color)
    {
        Init();

        if (anim != null)
        {
            anim.Stop();
            anim = null;
        }

        image.enabled = true;

        image.color = _color;
    }


	public static void Disable()
	{
        // Does not call Init, so before the mask exists it changes nothing.
        if (anim != null)
        {
            anim.Stop();
            anim = null;
        }

        if (image != null)
            image.enabled = false;
    }
}
