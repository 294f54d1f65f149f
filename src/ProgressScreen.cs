using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loading and waiting overlay: a title, a message, and either a progress bar or, while the
/// progress is unknown (below 0), a pulsing indicator. Built on first Show and kept across scene
/// loads; settings made before that are kept in the static fields and pushed on at build time.
/// </summary>
public class ProgressScreen : MonoBehaviour
{
	static int sort = 2999;

	static TextStyle titleStyle = new TextStyle()
	{
		FontColor 			= Color.white,
		FontSize 			= 48,
		Aligment 			= TextAnchor.MiddleCenter,
		BestFit 			= true,
		MinFitSize 			= 1,
		MaxFitSize 			= 48
	};

	static TextStyle msgStyle = new TextStyle()
	{
		FontColor 			= Color.white,
		FontSize 			= 32,
		Aligment 			= TextAnchor.MiddleCenter,
		BestFit 			= true,
		MinFitSize 			= 1,
		MaxFitSize 			= 32
	};

	public static Color indicatorColor1 = new Color(1, 1, 1, 0.25f);
	public static Color indicatorColor2 = new Color(1, 1, 1, 0.75f);

	static string _title 				= string.Empty;
	static string _message 				= string.Empty;
	static float _progress 				= -1f;
	static Color _backgroundColor 		= new Color(0, 0, 0, 0.75f);
	static Vector2 _resolution 			= new Vector2(1280, 720);
	static Sprite _indicatorSprite 		= null;
	static Vector2 _barSize 			= new Vector2(300, 30);
	static Vector2 _barBorderSize 		= new Vector2(2, 2);
	static Color _barValueColor 		= Color.green;

	static ProgressScreen instance;
	static GameObject 		go;
	static CanvasScaler 	scaler;
	static Image 			bg;
	static Text 			titleText;
	static Text 			msgText;
	static Image 			bar;
	static Image 			barBack;
	static Image 			fill;
	static Image 			indicator;
	static float 			animTime;

	// Unity's == treats a destroyed instance as null, so the overlay is built again after it is gone.
	static bool IsInitialized { get { return instance != null; } }

	public static bool IsShowing { get { return IsInitialized && go.activeSelf; } }

	public static string TitleText
	{
		get { return _title; }
		set
		{
			_title = value;
			if (IsInitialized) titleText.text = _title;
		}
	}
	public static string MessageText
	{
		get { return _message; }
		set
		{
			_message = value;
			if (IsInitialized) msgText.text = _message;
		}
	}
	public static TextStyle TitleTextStyle
	{
		get { return titleStyle; }
		set
		{
			titleStyle = Fallback(value);
			if (IsInitialized) titleStyle.SetTo(titleText);
		}
	}
	public static TextStyle MessageTextStyle
	{
		get { return msgStyle; }
		set
		{
			msgStyle = Fallback(value);
			if (IsInitialized) msgStyle.SetTo(msgText);
		}
	}

	/// <summary>
	/// Below 0 the bar is hidden and the indicator pulses; from 0 to 1 the bar is filled to that
	/// share.
	/// </summary>
	public static float Progress
	{
		get { return _progress; }
		set
		{
			_progress = value;
			if (IsInitialized)
			{
				bar.gameObject.SetActive(_progress >= 0);
				indicator.gameObject.SetActive(_progress < 0);
				fill.rectTransform.anchorMax = new Vector2(Mathf.Clamp(_progress, 0, 1), 1);
			}
		}
	}
	public static Color BackgroundColor
	{
		get { return _backgroundColor; }
		set
		{
			_backgroundColor = value;
			if (IsInitialized) bg.color = _backgroundColor;
		}
	}
	public static Vector2 TargetResolution
	{
		get { return _resolution; }
		set
		{
			_resolution = value;
			if (IsInitialized) scaler.referenceResolution = _resolution;
		}
	}
	public static Sprite IndicatorSprite
	{
		get { return _indicatorSprite; }
		set
		{
			_indicatorSprite = value;
			if (IsInitialized) indicator.sprite = _indicatorSprite;
		}
	}
	public static Vector2 ProgressBarSize
	{
		get { return _barSize; }
		set
		{
			_barSize = value;
			if (IsInitialized) bar.rectTransform.sizeDelta = _barSize;
		}
	}
	// The border is the frame left around the bar's inner track on each side.
	public static Vector2 ProgressBarBorderSize
	{
		get { return _barBorderSize; }
		set
		{
			_barBorderSize = value;
			if (IsInitialized) barBack.rectTransform.sizeDelta = _barBorderSize * -2f;
		}
	}
	public static Color ProgressBarValueColor
	{
		get { return _barValueColor; }
		set
		{
			_barValueColor = value;
			if (IsInitialized) fill.color = _barValueColor;
		}
	}

	// A null style is replaced by a default one, and a missing font by the built-in Arial.
	static TextStyle Fallback(TextStyle _style)
	{
		if (_style == null) _style = new TextStyle();
		if (_style.FontFamily == null)
			_style.FontFamily = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
		return _style;
	}

	static Image AddImage(string _name, Transform _parent, Vector2 _anchorMin, Vector2 _anchorMax, Vector2 _position, Vector2 _size)
	{
		GameObject _go = new GameObject(_name);
		_go.transform.SetParent(_parent);
		Image _image = _go.AddComponent<Image>();
		_image.rectTransform.anchorMin = _anchorMin;
		_image.rectTransform.anchorMax = _anchorMax;
		_image.rectTransform.anchoredPosition = _position;
		_image.rectTransform.sizeDelta = _size;
		return _image;
	}

	static Text AddText(string _name, float _y, float _height)
	{
		GameObject _go = new GameObject(_name);
		_go.transform.SetParent(go.transform);
		Text _text = _go.AddComponent<Text>();
		_text.rectTransform.anchorMin = new Vector2(0, 0.5f);
		_text.rectTransform.anchorMax = new Vector2(1, 0.5f);
		_text.rectTransform.anchoredPosition = new Vector2(0, _y);
		_text.rectTransform.sizeDelta = new Vector2(0, _height);
		_text.raycastTarget = false;
		return _text;
	}

	private static void Init()
	{
		if (IsInitialized) return;
		go = new GameObject("_PROGRESS");
		DontDestroyOnLoad(go);

		Canvas canvas 			= go.AddComponent<Canvas>();
		canvas.renderMode 		= RenderMode.ScreenSpaceOverlay;
		canvas.sortingOrder 	= sort;
		scaler 					= go.AddComponent<CanvasScaler>();
		scaler.uiScaleMode 		= CanvasScaler.ScaleMode.ScaleWithScreenSize;
		scaler.screenMatchMode 	= CanvasScaler.ScreenMatchMode.Expand;
		go.AddComponent<GraphicRaycaster>();
		instance 				= go.AddComponent<ProgressScreen>();
		go.SetActive(false);

		Vector2 _center = new Vector2(0.5f, 0.5f);
		// The background covers the screen and takes the clicks meant for the game below.
		bg 						= AddImage("_BG", go.transform, Vector2.zero, new Vector2(1, 1), Vector2.zero, Vector2.zero);
		titleText 				= AddText("_TITLE", 150, 100);
		indicator 				= AddImage("_INDICATOR", go.transform, _center, _center, Vector2.zero, new Vector2(100, 100));
		indicator.raycastTarget = false;
		// The bar is a white frame around a dark track; the fill grows from the left by its anchor.
		bar 					= AddImage("_BAR", go.transform, _center, _center, Vector2.zero, _barSize);
		barBack 				= AddImage("_TRACK", bar.transform, Vector2.zero, new Vector2(1, 1), Vector2.zero, Vector2.zero);
		barBack.color 			= Color.black;
		fill 					= AddImage("_FILL", barBack.transform, Vector2.zero, new Vector2(1, 1), Vector2.zero, Vector2.zero);
		msgText 				= AddText("_MSG", -150, 200);

		// The setters push the values kept so far onto the new components.
		TitleText 				= _title;
		MessageText 			= _message;
		TitleTextStyle 			= titleStyle;
		MessageTextStyle 		= msgStyle;
		Progress 				= _progress;
		BackgroundColor 		= _backgroundColor;
		TargetResolution 		= _resolution;
		IndicatorSprite 		= _indicatorSprite;
		ProgressBarBorderSize 	= _barBorderSize;
		ProgressBarValueColor 	= _barValueColor;
	}

	void Update()
	{
		if (_progress < 0)
		{
			animTime += Time.unscaledDeltaTime;
			indicator.color = Color.Lerp(indicatorColor1, indicatorColor2, Mathf.PingPong(animTime, 1));
		}
	}

	/// <summary>
	/// The styles are pushed again on every show, so a font set on a style object after the build
	/// (as Loader does) is applied.
	/// </summary>
	public static void Show()
	{
		Init();
		TitleTextStyle = titleStyle;
		MessageTextStyle = msgStyle;
		go.SetActive(true);
	}

	public static void Hide()
	{
		if (IsInitialized) go.SetActive(false);
	}
}
