/*
 * Builds a single persistent overlay canvas on first use, with a dimmed background, a message
 * label and up to three buttons, and shows it as a modal message box. Static properties hold the
 * appearance settings. Each setter pushes its value into the live components once Init has run,
 * and Init replays every setter at its end so values set earlier still take effect. Show and
 * ShowCustom reset the buttons, bind click handlers that close the box and then pass the chosen
 * result to the caller's callback, and defer focus to the background. The private Show saves the
 * cursor and focus state that Hide restores, while Update keeps the buttons in a row or column to
 * match screen orientation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// All state is static; the one component instance, created by Init on the root object, exists so
/// that Update and StopAllCoroutines have a MonoBehaviour to run on.
/// </summary>
public class MessageScreen : MonoBehaviour
{

	/// <summary>
	/// Default canvas sorting order, read by Init and changeable through SortingOrder.
	/// </summary>
	static int sort = 2998;

	/// <summary>
	/// FontFamily is null here; the ButtonTextStyle setter fills it with the built-in Arial font
	/// when Init replays the settings.
	/// </summary>
	static TextStyle btStyle	= new TextStyle()
	{
		FontColor 			= Color.white,
		FontFamily 			= null,
		FontSize 			= 32,
		Aligment 			= TextAnchor.MiddleCenter,
		ShadowColor 		= Color.black,
		ShadowSize 			= new Vector2( 0, 0 ),
		ShadowUseTextAlpha 	= true,
		OutlineSize 		= new Vector2( 0, 0 ),
		OutlineColor 		= Color.black,
		OutlineUseTextAlpha = true,
		BestFit 			= true,
		MinFitSize 			= 1,
		MaxFitSize 			= 32
	};
	
	static TextStyle msgStyle 	= new TextStyle()
	{
		FontColor 			= Color.white,
		FontFamily 			= null,
		FontSize 			= 40,
		Aligment 			= TextAnchor.MiddleCenter,
		ShadowColor 		= Color.black,
		ShadowSize 			= new Vector2( 0, 0 ),
		ShadowUseTextAlpha 	= true,
		OutlineSize 		= new Vector2( 0, 0 ),
		OutlineColor 		= Color.black,
		OutlineUseTextAlpha = true,
		BestFit 			= true,
		MinFitSize 			= 1,
		MaxFitSize 			= 40
	};

	static Sprite _buttonSprite			= null;
	static Vector2 _buttonSize			= new Vector2( 300, 75 ); 	
	static float _buttonMargin			= 50;
	/// <summary>
	/// Records which grid constraint was last applied, so TargetResolution and Update rewrite the
	/// constraint only when the orientation actually changes.
	/// </summary>
	static LayoutMode currentMode		= LayoutMode.Horizontal;
	/// <summary>
	/// With AutoByScreenSize, orientation is chosen from Screen.width and Screen.height by Update
	/// and by the private Show.
	/// </summary>
	static LayoutMode _buttonsLayoutMode= LayoutMode.AutoByScreenSize; 	
	static Vector2 _resolution			= new Vector2(1280,720);
	static Camera _camera				= null;
	static float _ppu					= 100;
		
	/// <summary>
	/// Tints are multiplied onto each button image; every state uses alpha 0.5.
	/// </summary>
	static ColorBlock _buttonColors = new ColorBlock()
	{
		colorMultiplier 	= 1,
		normalColor     	= new Color(0.25f, 0.25f, 0.25f, 0.5f),
		highlightedColor	= new Color(0.5f, 0.5f, 0.5f, 0.5f),
		pressedColor 		= new Color(0.75f, 0.75f, 0.75f, 0.5f),
		fadeDuration 		= 0.1f,
	};
	
	static Color _backgroundColor		= new Color( 0, 0, 0, 0.75f );
	/// <summary>
	/// Non-null only after Init has run; IsInitialized tests this field.
	/// </summary>
	static MessageScreen instance;
	
	/// <summary>
	/// References to the objects Init builds; they are set once and reused by every message, so all
	/// messages share the same three buttons.
	/// </summary>
	static GameObject 		go;
	static Canvas 			canvas;
	static CanvasScaler 	scaler;
	static Selectable		bgSel;
	static Image 			bg;
	static Image 			eventMask;
	static Image 			b1Image;
	static Image 			b2Image;
	static Image			b3Image;
	static Text				msgText;
	static Button			b1;
	static Button			b2;
	static Button			b3;
	static RectTransform	b1Rect;
	static RectTransform	b2Rect;
	static RectTransform	b3Rect;
	static GridLayoutGroup  buttons;
	static RectTransform	buttonsRect;
	static Text				b1Text;
	static Text				b2Text;
	static Text				b3Text;
	/// <summary>
	/// Vertical offset given to each button's anchoredPosition in Init, and given to b1 again when
	/// ShowCustom receives no texts.
	/// </summary>
	static float			buttonPosY = 275;
	/// <summary>
	/// Focused object before the first message opened; Hide restores it and then clears it.
	/// </summary>
	static GameObject 		lastSelected;
	static AspectRatioFitter aspectFitter;
	static bool IsInitialized { get { return instance != null; } }
	
	/// <summary>
	/// This setter and every settings setter below store the value in a static field and copy it
	/// into the live component only if Init has already run; values set earlier are applied by the
	/// replay at the end of Init.
	/// </summary>
	public static int SortingOrder 
	{ 
		get { return sort; } 
		set 
		{
			sort = value;
			if (IsInitialized) 	canvas.sortingOrder = sort;
		}
	}
	public static TextStyle MessageTextStyle 
	{ 
		get { return msgStyle; } 
		set 
		{
			// A null style is replaced by a default one and a missing font by built-in Arial, so
			// SetTo always receives a style with a font.
			if (value == null) value = new TextStyle();
			
			if (value.FontFamily == null)
				value.FontFamily = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
			msgStyle = value;
			// The private Show assigns this property again on every open, which reapplies the
			// style to the label.
			if (IsInitialized) 	msgStyle.SetTo( msgText );
		}
	}
	public static TextStyle ButtonTextStyle 
	{ 
		get { return btStyle; } 
		set 
		{
			if (value == null) value = new TextStyle();
			
			if (value.FontFamily == null)
				value.FontFamily = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;

			// The style is applied to all three labels, including those on hidden buttons.
			btStyle = value;
			if (IsInitialized)
			{
				btStyle.SetTo( b1Text );
				btStyle.SetTo( b2Text );
				btStyle.SetTo( b3Text );
			}
		}
	}
	public static Sprite ButtonSprite 
	{ 
		get { return _buttonSprite; } 
		set 
		{
			_buttonSprite = value;
			if (IsInitialized)
			{
				b1Image.sprite = _buttonSprite;
				b2Image.sprite = _buttonSprite;
				b3Image.sprite = _buttonSprite;
			}
		}
	}
	public static Vector2 ButtonSize 
	{ 
		get { return _buttonSize; } 
		set 
		{
			_buttonSize = value;
			// Every grid cell gets this size, so all visible buttons are the same size.
			if (IsInitialized) buttons.cellSize = _buttonSize;
		}
	}
	public static float ButtonMargin 
	{ 
		get { return _buttonMargin; } 
		set 
		{
			_buttonMargin = value;
			// The same margin is used horizontally and vertically. The content column's spacing
			// copies ButtonMargin only once, in Init; this setter updates only the grid.
			if (IsInitialized) buttons.spacing = new Vector2( _buttonMargin, _buttonMargin );
		}
	}
	public static LayoutMode ButtonsLayoutMode 
	{ 
		get { return _buttonsLayoutMode; } 
		set 
		{
			_buttonsLayoutMode = value;
			
			if (IsInitialized)
			{
				// A fixed row count of 1 puts all visible buttons in one row. A fixed column count
				// of 1, in the next branch, stacks them in one column.
				if (_buttonsLayoutMode == LayoutMode.Horizontal)
				{
					currentMode = LayoutMode.Horizontal;
					buttons.constraint = GridLayoutGroup.Constraint.FixedRowCount;
					buttons.constraintCount = 1;
				}
				else if (_buttonsLayoutMode == LayoutMode.Vertical)
				{
					currentMode = LayoutMode.Vertical;
					buttons.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
					buttons.constraintCount = 1;
				}
				else if (_buttonsLayoutMode == LayoutMode.AutoByTargetSize)
				{
					// Self-assignment reruns the TargetResolution setter so that it picks the
					// orientation. AutoByScreenSize changes nothing here; Update and the private
					// Show handle that mode.
					TargetResolution = TargetResolution;
				}
			}
		}
	}
	public static Vector2 TargetResolution 
	{ 
		get { return _resolution; } 
		set 
		{
			_resolution = value;
			
			if (IsInitialized)
			{
				scaler.referenceResolution = _resolution;
				// For example, 1280x720 gives 1280 / 720 ≈ 1.78, and the FitInParent fitter keeps
				// the content area at that ratio inside the canvas.
				aspectFitter.aspectRatio = _resolution.x / _resolution.y;
				
				if (_buttonsLayoutMode == LayoutMode.AutoByTargetSize)
				{
					// The comparison is strict: 1280x720 gives a row, while 720x1280 or a square
					// 1000x1000 gives a column.
					if (_resolution.x > _resolution.y)
					{
						if (currentMode != LayoutMode.Horizontal)
						{
							currentMode = LayoutMode.Horizontal;
							buttons.constraint = GridLayoutGroup.Constraint.FixedRowCount;
							buttons.constraintCount = 1;
						}
					}
					else
					{
						if (currentMode != LayoutMode.Vertical)
						{
							currentMode = LayoutMode.Vertical;
							buttons.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
							buttons.constraintCount = 1;
						}
					}
				}
			}
		}
	}
	public static Camera MainCamera 
	{ 
		get { return _camera; } 
		set 
		{
			_camera = value;
			if (IsInitialized)
			{
				canvas.worldCamera = _camera;
				
				// A camera switches the canvas to ScreenSpaceCamera; a null camera returns it to
				// overlay mode.
				if (_camera != null)
				{
					canvas.renderMode = RenderMode.ScreenSpaceCamera;
				}
				else
				{
					canvas.renderMode = RenderMode.ScreenSpaceOverlay;
				}
			}
		}
	}
	public static float PixelPerUnit 
	{ 
		get { return _ppu; } 
		set 
		{
			_ppu = value;
			if (IsInitialized) canvas.referencePixelsPerUnit = _ppu;
		}
	}
	public static ColorBlock ButtonColors 
	{ 
		get { return _buttonColors; } 
		set 
		{
			_buttonColors = value;
			if (IsInitialized)
			{
				b1.colors = _buttonColors;
				b2.colors = _buttonColors;
				b3.colors = _buttonColors;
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

	private static void Init()
	{
		// Init is idempotent, and every public Show entry calls it first, so the hierarchy is
		// built lazily and only once.
		if (IsInitialized) return;
		go		= new GameObject("_MESSAGE");
		// Keeps the message box alive across scene loads.
		DontDestroyOnLoad( go );
		
		canvas						= go.AddComponent<Canvas>( );
		canvas.renderMode			= RenderMode.ScreenSpaceOverlay;
		canvas.sortingOrder			= SortingOrder;
		scaler						= go.AddComponent<CanvasScaler>( );
		scaler.uiScaleMode 			= CanvasScaler.ScaleMode.ScaleWithScreenSize;
		// Expand scales the canvas so the whole reference resolution fits inside the screen.
		scaler.screenMatchMode 		= CanvasScaler.ScreenMatchMode.Expand;
		go.AddComponent<GraphicRaycaster>( );
		// Once instance is assigned, IsInitialized becomes true. No setter runs until the replay
		// at the end, when every component exists.
		instance					= go.AddComponent<MessageScreen>( );
		// The root stays inactive until Show activates it, so Update, which runs only on active
		// objects, does nothing while no message is up.
		go.SetActive( false );
		
		GameObject _bg					= new GameObject("_BG");
		_bg.transform.SetParent(go.transform);
		bg 								= _bg.AddComponent<Image>();
		bg.rectTransform.anchorMin 		= new Vector2(0,0);
		bg.rectTransform.anchorMax 		= new Vector2(1,1);
		bg.rectTransform.anchoredPosition = new Vector2(0,0);
		bg.rectTransform.sizeDelta 		= new Vector2(0,0);
		// This black is overwritten by the BackgroundColor replay at the end of Init.
		bg.color 						= Color.black;

		GameObject _cont 		= new GameObject("_CONTENT");
		_cont.transform.SetParent(go.transform);
		// Stacks the message label above the button group; both children are forced to expand, so
		// they share the content height.
		VerticalLayoutGroup vert	= _cont.AddComponent<VerticalLayoutGroup>();
		aspectFitter				= _cont.AddComponent<AspectRatioFitter>();
		aspectFitter.aspectMode		= AspectRatioFitter.AspectMode.FitInParent;
		aspectFitter.aspectRatio	= _resolution.x / _resolution.y;
		
		vert.childAlignment 		= TextAnchor.MiddleCenter;
		vert.childControlHeight		= true;
		vert.childControlWidth		= true;
		vert.childForceExpandWidth	= true;
		vert.childForceExpandHeight	= true;
		vert.spacing				= ButtonMargin;
		
		RectTransform _contRect		= _cont.GetComponent<RectTransform>( );
		_contRect.anchorMin 		= new Vector2(0,0);
		_contRect.anchorMax 		= new Vector2(1,1);
		_contRect.sizeDelta 		= new Vector2(0,0);
		_contRect.anchoredPosition	= new Vector2(0,0);
		
		
		GameObject _msgLabel 		= new GameObject("_MSG");
		_msgLabel.transform.SetParent(_cont.transform);
		msgText						= _msgLabel.AddComponent<Text>( );
		msgText.rectTransform.anchorMin 		= new Vector2( 0, 0.5f );
		msgText.rectTransform.anchorMax 		= new Vector2( 1, 0.5f );
		msgText.rectTransform.anchoredPosition 	= new Vector2( 0, msgStyle.FontSize );
		msgText.rectTransform.sizeDelta 		= new Vector2( 0, 300 );
		msgText.resizeTextForBestFit 			= true;
		msgText.alignment						= TextAnchor.LowerCenter;
		// The label ignores raycasts so it never takes clicks meant for the buttons or the
		// background.
		msgText.raycastTarget					= false;
		

		GameObject _btnGroup 		= new GameObject("_BUTTONS");
		_btnGroup.transform.SetParent(_cont.transform);
		
		buttons						= _btnGroup.AddComponent<GridLayoutGroup>( );
		buttonsRect					= _btnGroup.GetComponent<RectTransform>();
		
		buttons.startCorner			= GridLayoutGroup.Corner.UpperLeft;
		buttons.childAlignment 		= TextAnchor.UpperCenter;
		buttonsRect.anchoredPosition= new Vector2( 0, 0 );
		buttonsRect.sizeDelta 		= new Vector2( 0, 0 );

		GameObject _btn1			= new GameObject("_B1"); 
		GameObject _btn2			= new GameObject("_B2"); 
		GameObject _btn3			= new GameObject("_B3"); 
		_btn1.transform.SetParent(buttons.transform);
		_btn2.transform.SetParent(buttons.transform);
		_btn3.transform.SetParent(buttons.transform);

		b1							= _btn1.AddComponent<Button>(); 
		b2							= _btn2.AddComponent<Button>(); 
		b3							= _btn3.AddComponent<Button>(); 

		// The background carries an invisible Selectable, with no transition and no graphic, that
		// receives the first focus. Explicit navigation in any direction from it leads to b1.
		bgSel								= bg.gameObject.AddComponent<Selectable>();
		bgSel.transition					= Selectable.Transition.None;
		bgSel.targetGraphic					= null;
		Navigation bgNavig					= bgSel.navigation;
		bgNavig.mode						= Navigation.Mode.Explicit;
		bgNavig.selectOnDown				= b1;
		bgNavig.selectOnUp					= b1;
		bgNavig.selectOnRight				= b1;
		bgNavig.selectOnLeft				= b1;
		bgSel.navigation					= bgNavig;
		
		// Navigation is a struct, so each copy is edited and then written back at the end; editing
		// without that assignment would change nothing.
		Navigation nav1						= b1.navigation;
		Navigation nav2						= b2.navigation;
		Navigation nav3						= b3.navigation;
		nav1.mode							 = Navigation.Mode.Explicit;
		nav2.mode							 = Navigation.Mode.Explicit;
		nav3.mode							 = Navigation.Mode.Explicit;

		// Down or right moves b1 to b2, b2 to b3 and b3 to b1; up or left cycles the other way.
		nav1.selectOnDown					= b2;
		nav1.selectOnRight					= b2;
		nav1.selectOnUp						= b3;
		nav1.selectOnLeft					= b3;

		nav2.selectOnDown					= b3;
		nav2.selectOnRight					= b3;
		nav2.selectOnUp						= b1;
		nav2.selectOnLeft					= b1;

		nav3.selectOnDown					= b1;
		nav3.selectOnRight					= b1;
		nav3.selectOnUp						= b2;
		nav3.selectOnLeft					= b2;

		b1.navigation = nav1;
		b2.navigation = nav2;
		b3.navigation = nav3;

		b1Image						= _btn1.AddComponent<Image>(); 
		b2Image						= _btn2.AddComponent<Image>(); 
		b3Image						= _btn3.AddComponent<Image>();
		
		// Sliced images let a nine-slice ButtonSprite stretch to the cell size without distorting
		// its borders.
		b1Image.type				= Image.Type.Sliced;
		b2Image.type				= Image.Type.Sliced;
		b3Image.type				= Image.Type.Sliced;
		
		GameObject _textb1			= new GameObject("_B_TEXT"); 
		GameObject _textb2			= new GameObject("_B_TEXT"); 
		GameObject _textb3			= new GameObject("_B_TEXT"); 
		_textb1.transform.SetParent(_btn1.transform);
		_textb2.transform.SetParent(_btn2.transform);
		_textb3.transform.SetParent(_btn3.transform);

		b1Text						= _textb1.AddComponent<Text>(); 
		b2Text						= _textb2.AddComponent<Text>(); 
		b3Text						= _textb3.AddComponent<Text>();

		b1Text.rectTransform.anchorMin	= new Vector2( 0, 0.5f );
		b1Text.rectTransform.anchorMax	= new Vector2( 1, 0.5f );
		b1Text.rectTransform.anchoredPosition	= new Vector2( 0, 0 );
		b1Text.resizeTextMinSize		= 1;
		b1Text.resizeTextMaxSize		= 100;
		b1Text.resizeTextForBestFit		= true;
		b2Text.rectTransform.anchorMin	= new Vector2( 0, 0.5f );
		b2Text.rectTransform.anchorMax	= new Vector2( 1, 0.5f );
		b2Text.rectTransform.anchoredPosition	= new Vector2( 0, 0 );
		b2Text.resizeTextMinSize		= 1;
		b2Text.resizeTextMaxSize		= 100;
		b2Text.resizeTextForBestFit		= true;
		b3Text.rectTransform.anchorMin	= new Vector2( 0, 0.5f );
		b3Text.rectTransform.anchorMax	= new Vector2( 1, 0.5f );
		b3Text.rectTransform.anchoredPosition	= new Vector2( 0, 0 );
		b3Text.resizeTextMinSize		= 1;
		b3Text.resizeTextMaxSize		= 100;
		b3Text.resizeTextForBestFit		= true;
		b1Text.alignment				= TextAnchor.MiddleCenter;
		b2Text.alignment				= TextAnchor.MiddleCenter;
		b3Text.alignment				= TextAnchor.MiddleCenter;
		b1Text.fontSize					= 24;
		b2Text.fontSize					= 24;
		b3Text.fontSize					= 24;

		// The ColorBlock tints act on these images because they are the buttons' target graphics.
		b1.targetGraphic = b1Image;
		b2.targetGraphic = b2Image;
		b3.targetGraphic = b3Image;
		

		b1Rect							= _btn1.GetComponent<RectTransform>();
		b2Rect							= _btn2.GetComponent<RectTransform>();
		b3Rect							= _btn3.GetComponent<RectTransform>();
		b1Rect.anchorMax				= new Vector2( 0.5f, 0 );
		b2Rect.anchorMax				= new Vector2( 0.5f, 0 );
		b3Rect.anchorMax				= new Vector2( 0.5f, 0 );
		b1Rect.anchorMin				= new Vector2( 0.5f, 0 );
		b2Rect.anchorMin				= new Vector2( 0.5f, 0 );
		b3Rect.anchorMin				= new Vector2( 0.5f, 0 );
		b1Rect.anchoredPosition			= new Vector2( 0, buttonPosY );
		b2Rect.anchoredPosition			= new Vector2( 0, buttonPosY );
		b3Rect.anchoredPosition			= new Vector2( 0, buttonPosY );
		
		// Added last so it is the topmost sibling. When its raycastTarget is on, it catches
		// pointer events above the buttons; Hide turns it on and the private Show turns it off.
		GameObject _mask				= new GameObject("_EVENTMASK");
		eventMask						= _mask.AddComponent<Image>( );
		_mask.transform.SetParent(go.transform);

		eventMask.rectTransform.anchorMin 		= new Vector2(0,0);
		eventMask.rectTransform.anchorMax 		= new Vector2(1,1);
		eventMask.rectTransform.anchoredPosition= new Vector2(0,0);
		eventMask.rectTransform.sizeDelta 		= new Vector2(0,0);
		eventMask.color 						= Color.clear;
		eventMask.raycastTarget 				= false;
		
		go.SetActive(false);
		
		// The root is inactive but instance is set, so each setter now pushes its stored value
		// into the new components. Self-assignments such as ButtonSize = ButtonSize exist only to
		// run the setter.
		BackgroundColor			= _backgroundColor;
		ButtonColors			= _buttonColors;
		ButtonSprite			= _buttonSprite;
		ButtonSize				= ButtonSize;
		ButtonMargin			= ButtonMargin;
		ButtonsLayoutMode		= ButtonsLayoutMode;
		TargetResolution		= TargetResolution;
		PixelPerUnit			= PixelPerUnit;
		MainCamera				= MainCamera;
		ImageMaterial			= ImageMaterial;
		ButtonTextStyle			= ButtonTextStyle;
		MessageTextStyle		= MessageTextStyle;
	}

	void Update()
	{
		// Only AutoByScreenSize follows the live screen each frame; for example, rotating from
		// 1920x1080 to 1080x1920 turns the row into a column. The strict comparison makes a square
		// screen vertical.
		if (_buttonsLayoutMode == LayoutMode.AutoByScreenSize)
		{
			if (Screen.width > Screen.height)
			{
				if (currentMode != LayoutMode.Horizontal)
				{
					currentMode = LayoutMode.Horizontal;
					buttons.constraint = GridLayoutGroup.Constraint.FixedRowCount;
					buttons.constraintCount = 1;
				}
			}
			else
			{
				if (currentMode != LayoutMode.Vertical)
				{
					currentMode = LayoutMode.Vertical;
					buttons.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
					buttons.constraintCount = 1;
				}
			}
		}
	}

	private static Material _imgMat;
	public static Material ImageMaterial 
	{ 
		get { return _imgMat; } 
		set 
		{
			_imgMat = value;
			
			if (IsInitialized)
			{
				// The material is shared by the background, the three button images and the event
				// mask, but not by the text components.
				bg.material 		= _imgMat;
				b3Image.material 	= _imgMat;
				b2Image.material 	= _imgMat;
				b1Image.material 	= _imgMat;
				eventMask.material 	= _imgMat;
			}
		}
	}
	
	/// <summary>
	/// True from the private Show until Hide; it guards the cursor save and restore.
	/// </summary>
	private static bool _show = false;
	public static bool IsShowing { get { return _show; } }

	/// <summary>
	/// Each array is indexed by meaning: 0 Ok, 1 Yes, 2 No, 3 Abort, 4 Retry, 5 Cancel, following
	/// the English entry. Show and ShowCustom read labels by these indexes.
	/// </summary>
	private static Dictionary<SystemLanguage, string[]> _languages
		= new Dictionary<SystemLanguage, string[]>()
		{ 
			{ SystemLanguage.English, new string[]{ "Ok", "Yes", "No", "Abort", "Retry", "Cancel" } },
			{ SystemLanguage.Hungarian, new string[]{ "Ok", "Igen", "Nem", "Megszakít", "Újra", "Mégse" } } 
		};

	private static string[] Lang
	{
		get
		{
			// A current language of "HU" selects the Hungarian labels; any other value falls back
			// to English.
			if (Languages.CurrentLanguage == "HU")
			{
				return _languages[ SystemLanguage.Hungarian ];
			}
			return _languages[ SystemLanguage.English ];
		}
	}

	/// <summary>
	/// Cursor visibility and lock mode saved by the private Show when a message first opens, and
	/// restored by Hide.
	/// </summary>
	private static bool cursorVisibled 	= false;
	private static CursorLockMode lockMode;
	
	public static void Show( string _msg, MessageButtons _buttons = MessageButtons.Ok, Action<MessageResult> _callBack = null, bool _FadeAnim = false )
	{
		Init( );
		// Stops coroutines on the instance left over from a previous message before it is reused.
		instance.StopAllCoroutines();
		msgText.text = _msg;

		// All buttons are hidden and stripped of listeners first, so callbacks from an earlier
		// message cannot fire for this one.
		b1.gameObject.SetActive(false);
		b2.gameObject.SetActive(false);
		b3.gameObject.SetActive(false);

		b1.onClick.RemoveAllListeners( );
		b2.onClick.RemoveAllListeners( );
		b3.onClick.RemoveAllListeners( );
		
		// The callback is captured by each listener and may be null. A value matching none of the
		// four branches leaves every button hidden.
		if (_buttons == MessageButtons.Ok)
		{
			b1.gameObject.SetActive(true);
			b1Text.text = Lang[0];
			b1.onClick.AddListener( ( ) => { Click( MessageResult.Ok, _callBack ); } );
		}
		else if (_buttons == MessageButtons.YesNo)
		{
			b1.gameObject.SetActive(true);
			b1Text.text = Lang[1];
			b1.onClick.AddListener( ( ) => { Click( MessageResult.Yes, _callBack ); } );
			b2.gameObject.SetActive(true);
			b2Text.text = Lang[2];
			b2.onClick.AddListener( ( ) => { Click( MessageResult.No, _callBack ); } );
		}
		else if (_buttons == MessageButtons.YesNoCancel)
		{
			b1.gameObject.SetActive(true);
			b1Text.text = Lang[1];
			b1.onClick.AddListener( ( ) => { Click( MessageResult.Yes, _callBack ); } );
			b2.gameObject.SetActive(true);
			b2Text.text = Lang[2];
			b2.onClick.AddListener( ( ) => { Click( MessageResult.No, _callBack ); } );
			b3.gameObject.SetActive(true);
			// Cancel uses index 5 and comes third; the label indexes do not follow the button
			// order.
			b3Text.text = Lang[5];
			b3.onClick.AddListener( ( ) => { Click( MessageResult.Cancel, _callBack ); } );
		}
		else if (_buttons == MessageButtons.RetryAbortCancel)
		{
			b1.gameObject.SetActive(true);
			// Retry is on b1 and Abort on b2, so the labels read Retry, Abort, Cancel from first
			// to last.
			b1Text.text = Lang[4];
			b1.onClick.AddListener( ( ) => { Click( MessageResult.Retry, _callBack ); } );
			b2.gameObject.SetActive(true);
			b2Text.text = Lang[3];
			b2.onClick.AddListener( ( ) => { Click( MessageResult.Abort, _callBack ); } );
			b3.gameObject.SetActive(true);
			b3Text.text = Lang[5];
			b3.onClick.AddListener( ( ) => { Click( MessageResult.Cancel, _callBack ); } );
		}
		
		// Focus on the background is queued through CallFrameDelay with a count of 2 instead of
		// being set at once.
		Extensions.Coroutines.CallFrameDelay(2, () => { bgSel.Select(); });
		
		Show( );
	}

	public static void ShowCustom( string _msg, Action<MessageCustomResult> _callBack, params string[] _buttonTexts )
	{
		Init( );
		instance.StopAllCoroutines();
		msgText.text = _msg;
		
		b1.gameObject.SetActive(false);
		b2.gameObject.SetActive(false);
		b3.gameObject.SetActive(false);
		
		b1.onClick.RemoveAllListeners( );
		b2.onClick.RemoveAllListeners( );
		b3.onClick.RemoveAllListeners( );

		// One text shows one button and two texts show two. Three or more texts show three, and
		// any texts after the third are ignored; for example, four texts still give Button1 to
		// Button3.
		if (_buttonTexts != null && _buttonTexts.Length > 0)
		{
			if (_buttonTexts.Length == 1)
			{
				b1.gameObject.SetActive(true);
				b1Text.text = _buttonTexts[0];
				b1.onClick.AddListener( ( ) => { CustomClick( MessageCustomResult.Button1, _callBack ); } );
			}
			else if (_buttonTexts.Length == 2)
			{
				b1.gameObject.SetActive(true);
				b1Text.text = _buttonTexts[0];
				b1.onClick.AddListener( ( ) => { CustomClick( MessageCustomResult.Button1, _callBack ); } );
				b2.gameObject.SetActive(true);
				b2Text.text = _buttonTexts[1];
				b2.onClick.AddListener( ( ) => { CustomClick( MessageCustomResult.Button2, _callBack ); } );
			}
			else if (_buttonTexts.Length >= 3)
			{
				b1.gameObject.SetActive(true);
				b1Text.text = _buttonTexts[0];
				b1.onClick.AddListener( ( ) => { CustomClick( MessageCustomResult.Button1, _callBack ); } );
				b2.gameObject.SetActive(true);
				b2Text.text = _buttonTexts[1];
				b2.onClick.AddListener( ( ) => { CustomClick( MessageCustomResult.Button2, _callBack ); } );
				b3.gameObject.SetActive(true);
				b3Text.text = _buttonTexts[2];
				b3.onClick.AddListener( ( ) => { CustomClick( MessageCustomResult.Button3, _callBack ); } );
			}	
		}
		else
		{
			b1.gameObject.SetActive(true);
			b1Rect.anchoredPosition	= new Vector2( 0, buttonPosY );
			b1Text.text = Lang[0];
			b1.onClick.AddListener( ( ) => { CustomClick( MessageCustomResult.Button1, _callBack ); } );
		}

		// Selects the same background object that bgSel sits on, through the EventSystem rather
		// than Select.
		Extensions.Coroutines.CallFrameDelay(2, () => { EventSystem.current.SetSelectedGameObject( bg.gameObject ); });
		
		Show( );
	}

	private static void Click(MessageResult _result, Action<MessageResult> _callBack )
	{
		// Hide runs before the callback, so a callback that opens another message is not closed by
		// this click.
		Hide( );
		
		if (_callBack != null) _callBack( _result );
	}
	
	private static void CustomClick( MessageCustomResult _result, Action<MessageCustomResult> _callBack )
	{
		Hide();
		
		if (_callBack != null) _callBack(_result);
	}
	
	private static void Show()
	{
		// Cursor handling runs only in Windows and WebGL players and in the editor.
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WebGLPlayer || Application.isEditor)
		{
			// The cursor state is saved only if no message is already up, so a second message
			// cannot overwrite the saved state with the forced-visible cursor.
			if (!IsShowing)
			{
				cursorVisibled = Cursor.visible;
				lockMode = Cursor.lockState;
				Cursor.visible = true;
				Cursor.lockState = CursorLockMode.None;
			}
		}
		
		// Reassigning the styles reruns their setters and reapplies them to the labels.
		ButtonTextStyle = btStyle;
		MessageTextStyle = msgStyle;

		// Unlike Update, this sets the constraint even when currentMode already matches, so the
		// layout is correct on the first frame.
		if (_buttonsLayoutMode == LayoutMode.AutoByScreenSize)
		{
			if (Screen.width > Screen.height)
			{
				currentMode = LayoutMode.Horizontal;
				buttons.constraint = GridLayoutGroup.Constraint.FixedRowCount;
				buttons.constraintCount = 1;
			}
			else
			{
				currentMode = LayoutMode.Vertical;
				buttons.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
				buttons.constraintCount = 1;
			}
		}
		_show = true;

		instance.StopAllCoroutines();
		// The focused object is captured before activation, unless a message is already up. Hide
		// restores it, returning focus to whatever had it before the first message opened.
		if (!go.activeSelf) lastSelected = EventSystem.current.currentSelectedGameObject;

		go.SetActive(true);

		// Undoes what Hide set when it closed the previous message, so the reused buttons accept
		// clicks again.
		b1.interactable = true;
		b2.interactable = true;
		b3.interactable = true;

		eventMask.raycastTarget = false;
	}
	
	private static void Hide()
	{
		// The IsShowing check makes Hide restore only a cursor state that Show actually saved.
		if (IsShowing)
		{
			if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WebGLPlayer || Application.isEditor)
			{
				Cursor.visible = cursorVisibled;
				Cursor.lockState = lockMode;
			}
		}

		// Blocks pointer input and disables the buttons as the box closes, so a second click
		// cannot start another callback.
		eventMask.raycastTarget = true;
		b1.interactable = false;
		b2.interactable = false;
		b3.interactable = false;

		instance.StopAllCoroutines();
		go.SetActive( false );
		
		// A null lastSelected leaves nothing selected.
		EventSystem.current.SetSelectedGameObject( lastSelected );
		lastSelected = null;
		_show = false;
	}

}
