/*
 * Shows full-screen ads, either through Unity Ads or through a self-hosted fallback that downloads
 * an ad list, button sprites, a banner image and an optional video from baseURL. Initialize builds
 * one persistent GameObject holding an overlay canvas, an AudioSource and this component, then
 * starts a background download of the list and sprites; every UI piece lives in a static field
 * shared by all methods. Show takes the fallback on a one-in-five roll or when Unity Ads is not
 * initialized. The fallback coroutine waits for any running download, picks an ad without repeats,
 * loads its image, then prepares its video if the video URL answers. Update drives the countdown
 * and skip timer, OnSkipClick swaps to the still image, and Close hides everything and fires the
 * stored callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using UnityEngine.Advertisements;
using System;
using System.IO;
using UnityEngine.Networking;

public class AdsManager : MonoBehaviour
{
	/// <summary>
	/// Font for the loading and countdown text; when null it is filled from the built-in Arial on
	/// first use, so a caller may assign its own before Initialize.
	/// </summary>
	public static Font loadingFont;

	//                PUBLIC VARIABLES
	//************************************************
	public static string ID = "YOUR_UNITY_ADS_GAME_ID";

	//                PRIVATE VARIABLES
	//************************************************
	private static string gameStoreID = "com.borogames.coordinates";
    /// <summary>
    /// Root for every fallback download: ads.txt, the three button images, and each entry's image
    /// and video names are appended to it.
    /// </summary>
    private static string baseURL = "http://ads.example/ads/";

    /// <summary>
    /// Store scheme used for storeLink on Android; other platforms use the browser base below, and
    /// the ad's id is appended to either.
    /// </summary>
    private static string playStoreBase = "market://details?id=";
	private static string playStoreBrowserBase = "https://play.google.com/store/apps/details?id=";

	public static string loadingTitle = "Loading...";
	
	/// <summary>
	/// Built once when the type initializes, so a later change to baseURL does not reach these
	/// three.
	/// </summary>
	private static string skipURL = baseURL + "ads_skip.png";
	private static string closeURL = baseURL + "ads_close.png";
	private static string ringURL = baseURL + "ads_ring.png";
	
	/// <summary>
	/// Side length, in reference-resolution units, of the skip, close and countdown circles; their
	/// centers sit buttonSize / 1.25 = 102.4 units in from the top corners.
	/// </summary>
	private static float buttonSize = 128f;

	/// <summary>
	/// Unscaled time when Prepare was called, or -1 when no prepare is pending; Update stops a
	/// video whose prepare runs past 4 seconds.
	/// </summary>
	private static float prepareStart = -1;

	/// <summary>
	/// Acts as an out-parameter for coroutines, which cannot return values: the callee writes
	/// isSucces and www before it ends, and the caller reads them after yield return
	/// StartCoroutine.
	/// </summary>
	private class DownloadResult
	{
		public WWW www;
		public bool isSucces;
	}

	private class AdsData
	{
		public string id;
		public string video;
		public string image;
		public bool isValid;
		/// <summary>
		/// Parses "id | image" or "id | image | video", split on space-bar-space; any other part
		/// count leaves id null, so isValid ends false. E.g. "a | b.png" gives id a, image b.png,
		/// no video and is valid, while "a|b.png" yields one part and is invalid.
		/// </summary>
		public AdsData (string _data)
		{
			try {
				if (string.IsNullOrEmpty(_data))
				{
					isValid = false;
					return;
				}

				string[] arr = _data.Split(new string[]{" | "}, StringSplitOptions.None);
				if (arr.Length == 2)
				{
					id = arr[0];
					image = arr[1];
					video = null;
					isValid = true;
				}
				else if (arr.Length == 3) 
				{
					id = arr[0];
					image = arr[1];
					video = arr[2];
					isValid = true;
				}

				// Rejects lines such as " | b.png" whose first part is empty.
				if (string.IsNullOrEmpty(id))
					isValid = false;

				if (string.IsNullOrEmpty(image))
					isValid = false;
			} catch(Exception) {

			}
		}
	}

	/// <summary>
	/// Seconds of playback, counted in unscaled time from the started event, before the skip button
	/// becomes clickable.
	/// </summary>
	private static float skipTime = 5f;

	/// <summary>
	/// Unscaled time of the latest show request on either path; set before the ad actually appears.
	/// </summary>
	private static float _lastShow = 0f;
	public static float LastShow {
		get {
			return _lastShow;
		}
	}

	/// <summary>
	/// Incremented per request on either path, not per completed view.
	/// </summary>
	private static int _showCount = 0;
	public static int ShowedCount  {
		get {
			return _showCount;
		}
	}

	/// <summary>
	/// Opened when the ad surface is clicked; set for each chosen ad.
	/// </summary>
	private static string storeLink = string.Empty;

	/// <summary>
	/// Maps AdsType to Unity Ads placement names; every type but Rewarded uses the plain video
	/// placement.
	/// </summary>
	public static string PlacementID(AdsType _type) {
		if (_type == AdsType.Rewarded)
			return "rewardedVideo";
		else
			return "video";
	}

	//                PUBLIC PROPERTIES
	//************************************************
	public static bool IsInitialized {
		// False until Initialize has created the instance, even if Unity Ads itself already
		// reports initialized.
		get {
			if (instance == null) {
				return false;
			}
			return Advertisement.isInitialized;
		}
	}

	//                PRIVATE VARIABLES
	//************************************************
	private static Sprite skipSprite;
	private static Sprite closeSprite;
	private static Sprite ringSprite;
	private static Texture2D adsTexture;
	private static float videoStartTime;

	/// <summary>
	/// The single component created by Initialize; a non-null value is what stops Initialize from
	/// building a second canvas.
	/// </summary>
	private static AdsManager instance;
	/// <summary>
	/// Persistent host for the AudioSource, this component and, during playback, the VideoPlayer.
	/// </summary>
	private static GameObject go;

	//video
	private static VideoPlayer player;
	private static CanvasScaler scaler;
	private static Canvas canvas;
	private static Button skip;
	private static Image skipFill;
	private static Image remaingImage;
	private static Text remaingText;
	private static Image skipFillGrey;
	private static Image skipImage;
	private static Button close;
	private static Image closeFill;
	private static Image closeImage;
	private static Image bg;
	private static Text loadingText;
	private static RawImage targetImage;
	private static Button adsButton;
	private static AspectRatioFitter targetAspect;
	private static AudioSource videoAudio;

	/// <summary>
	/// Indices into fullGameList not yet shown in the current round; refilled when empty so each ad
	/// appears once per round.
	/// </summary>
	private static List<int> gameList = new List<int> (); 
	private static List<AdsData> fullGameList;

	/// <summary>
	/// Callback for the fallback path, invoked and cleared by Close.
	/// </summary>
	private static System.Action customCallback;

	/// <summary>
	/// True while DownloadAssets runs, so the fallback coroutine waits instead of starting a
	/// parallel download.
	/// </summary>
	private static bool isDownloadRun = false;

	/// <summary>
	/// Returns early once both the instance and Unity Ads are ready; otherwise builds the UI only
	/// when instance is null, then starts Unity Ads initialization if needed, so a repeat call just
	/// retries the SDK init.
	/// </summary>
	public static void Initialize()
	{
		if (IsInitialized )
			return;

		if (instance == null) {

			go = new GameObject ("_ADS");
			// Keeps the ad canvas and any playing video alive across scene loads.
			GameObject.DontDestroyOnLoad (go);
			videoAudio = go.AddComponent<AudioSource> ();
			videoAudio.spatialBlend = 0f;
			// The ad pauses the game's sounds through the listener; its own video keeps its sound.
			videoAudio.ignoreListenerPause = true;
			instance = go.AddComponent<AdsManager>();
			GameObject canvasGameObject = new GameObject("_ADS_CANVAS");
			canvasGameObject.transform.SetParent(go.transform, false);

			canvas = canvasGameObject.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			// A high sorting order draws the ad above the game's own overlay canvases.
			canvas.sortingOrder = 30000;

			scaler = canvasGameObject.AddComponent<CanvasScaler>();
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
			// With Expand matching, the 1000x1000 reference grows along the longer screen side, so
			// the shorter side maps to 1000 units.
			scaler.referenceResolution = new Vector2(1000f, 1000f);

			canvasGameObject.AddComponent<GraphicRaycaster>();

			GameObject bgGO = new GameObject("_ADS_BG");
			bgGO.transform.SetParent(canvasGameObject.transform, false);

			bg = bgGO.AddComponent<Image>();
			bg.rectTransform.anchorMin = new Vector2(0f, 0f);
			bg.rectTransform.anchorMax = new Vector2(1f, 1f);
			bg.rectTransform.anchoredPosition = new Vector2();
			bg.rectTransform.sizeDelta = new Vector2();

			bg.color = Color.black;

			GameObject targetBox = new GameObject("_ADS_VIDEO");
			targetBox.transform.SetParent(canvasGameObject.transform, false);
			// The ad surface is a button so a click opens storeLink; it stays non-interactable
			// until OnSkipClick shows the still image.
			adsButton = targetBox.AddComponent<Button>();
			adsButton.targetGraphic = null;
			adsButton.interactable = false;
			adsButton.onClick.AddListener(OnAdsClick);

			GameObject text = new GameObject("_LOADING_TEXT");
			text.transform.SetParent(canvasGameObject.transform, false);
			loadingText = text.AddComponent<Text>();
			if (loadingFont == null)
				loadingFont = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
			loadingText.font = loadingFont;
			loadingText.text = loadingTitle;
			loadingText.rectTransform.anchorMin = new Vector2(0f, 0f);
			loadingText.rectTransform.anchorMax = new Vector2(1f, 1f);
			loadingText.rectTransform.anchoredPosition = new Vector2();
			loadingText.rectTransform.sizeDelta = new Vector2();
			loadingText.fontSize = 42;
			loadingText.color = Color.white;
			loadingText.alignment = TextAnchor.MiddleCenter;
			loadingText.enabled = false;

			//REMAING
			GameObject remain = new GameObject("_REMAIN_IMAGE");
			remain.transform.SetParent(canvasGameObject.transform, false);
			remaingImage = remain.AddComponent<Image>();
			remaingImage.rectTransform.anchorMax = new Vector2(1f, 1f);
			remaingImage.rectTransform.anchorMin = new Vector2(1f, 1f);
			remaingImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonSize);
			remaingImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonSize);
			// Anchored top-right at the same spot as the close button; OnSkipClick hides this
			// circle before it shows close.
			remaingImage.rectTransform.anchoredPosition = new Vector2(-buttonSize / 1.25f, -buttonSize / 1.25f);

			remaingImage.color = new Color (1, 1, 1, 0.9f);

			Outline remaingOutline = remaingImage.gameObject.AddComponent<Outline>();
			remaingOutline.useGraphicAlpha = true;
			remaingOutline.effectColor = Color.black;
			remaingOutline.effectDistance = new Vector2(2, 2);

			GameObject remaingTextDO = new GameObject ("_ADS_REMAING");
			remaingTextDO.transform.SetParent(remain.transform, false);
			remaingText = remaingTextDO.AddComponent<Text>();
			remaingText.text = string.Empty;
			remaingText.resizeTextForBestFit = false;
			remaingText.fontSize = 50;
			remaingText.alignment = TextAnchor.MiddleCenter;
			remaingText.rectTransform.anchorMax = new Vector2(1f, 1f);
			remaingText.rectTransform.anchorMin = new Vector2(0f, 0f);
			remaingText.rectTransform.anchoredPosition = new Vector2();
			remaingText.rectTransform.sizeDelta = new Vector2();
			remaingText.alignByGeometry = true;

			remaingText.color = new Color (1, 1, 1, 0.9f);

			Outline remaingTextOutline = remaingText.gameObject.AddComponent<Outline>();
			remaingTextOutline.useGraphicAlpha = true;
			remaingTextOutline.effectColor = Color.black;
			remaingTextOutline.effectDistance = new Vector2(2, 2);

			// The video or image is drawn on this RawImage; it starts clear so nothing shows until
			// a texture arrives.
			targetImage = targetBox.AddComponent<RawImage>();
			targetImage.rectTransform.anchorMin = new Vector2(0f, 0f);
			targetImage.rectTransform.anchorMax = new Vector2(1f, 1f);
			targetImage.rectTransform.anchoredPosition = new Vector2();
			targetImage.rectTransform.sizeDelta = new Vector2();
			targetImage.texture = null;
			targetImage.color = Color.clear;
			targetAspect = targetBox.AddComponent<AspectRatioFitter>();
			targetAspect.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
			// 16:9 until a video or image supplies its real size.
			targetAspect.aspectRatio = 16f / 9f;
			GameObject skipDO = new GameObject("_SKIP_BUTTON");
			skipDO.transform.SetParent(canvasGameObject.transform, false);
			skip = skipDO.AddComponent<Button>();
			skip.onClick.AddListener(OnSkipClick);
			skip.interactable = false;
			skipImage = skipDO.AddComponent<Image>();
			skipImage.rectTransform.anchorMax = new Vector2(0f, 1f);
			skipImage.rectTransform.anchorMin = new Vector2(0f, 1f);
			skipImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonSize);
			skipImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonSize);
			// Mirrors the countdown circle at the top-left corner.
			skipImage.rectTransform.anchoredPosition = new Vector2(buttonSize / 1.25f, -buttonSize / 1.25f);

			Outline skipOutline = skipDO.AddComponent<Outline>();
			skipOutline.effectColor = Color.black;
			skipOutline.effectDistance = new Vector2(2, 2);

			GameObject skipGreyDO = new GameObject("_SKIPS_FILL_BG");
			skipGreyDO.transform.SetParent(skipDO.transform, false);
			skipFillGrey = skipGreyDO.AddComponent<Image>();
			skipFillGrey.color = Color.grey;
			skipFillGrey.rectTransform.anchorMin = new Vector2(0f, 0f);
			skipFillGrey.rectTransform.anchorMax = new Vector2(1f, 1f);
			skipFillGrey.rectTransform.anchoredPosition = new Vector2();
			skipFillGrey.rectTransform.sizeDelta = new Vector2();

			GameObject skipFillDO = new GameObject("_SKIPS_FILL");
			skipFillDO.transform.SetParent(skipDO.transform, false);
			skipFill = skipFillDO.AddComponent<Image>();
			// Radial fill from the top, clockwise; Update raises fillAmount from 0 to 1 over
			// skipTime.
			skipFill.type = Image.Type.Filled;
			skipFill.fillAmount = 0f;
			skipFill.fillMethod = Image.FillMethod.Radial360;
			skipFill.fillOrigin = (int)Image.Origin360.Top;
			skipFill.fillClockwise = true;

			skipFill.rectTransform.anchorMin = new Vector2(0f, 0f);
			skipFill.rectTransform.anchorMax = new Vector2(1f, 1f);
			skipFill.rectTransform.anchoredPosition = new Vector2();
			skipFill.rectTransform.sizeDelta = new Vector2();

			Outline skipFillOutline = skipFillDO.AddComponent<Outline>();
			skipFillOutline.effectColor = Color.black;
			skipFillOutline.effectDistance = new Vector2(2, 2);

			GameObject closeDO = new GameObject("_CLOSE_BUTTON");
			closeDO.transform.SetParent(canvasGameObject.transform, false);
			close = closeDO.AddComponent<Button>();
			closeImage = closeDO.AddComponent<Image>();
			closeImage.rectTransform.anchorMax = new Vector2(1, 1f);
			closeImage.rectTransform.anchorMin = new Vector2(1, 1f);
			closeImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonSize);
			closeImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonSize);
			closeImage.rectTransform.anchoredPosition = new Vector2(-buttonSize / 1.25f, -buttonSize / 1.25f);
			close.onClick.AddListener(OnCloseClick);

			Outline closeOutline = closeDO.AddComponent<Outline>();
			closeOutline.effectColor = Color.black;
			closeOutline.effectDistance = new Vector2(2, 2);

			GameObject closeFillBG = new GameObject("_CLOSE_FILL");
			closeFillBG.transform.SetParent(closeDO.transform, false);
			closeFill = closeFillBG.AddComponent<Image>();
			closeFill.rectTransform.anchorMin = new Vector2(0f, 0f);
			closeFill.rectTransform.anchorMax = new Vector2(1f, 1f);
			closeFill.rectTransform.anchoredPosition = new Vector2();
			closeFill.rectTransform.sizeDelta = new Vector2();

			Outline fillOutline = closeFillBG.AddComponent<Outline>();
			fillOutline.effectColor = Color.black;
			fillOutline.effectDistance = new Vector2(2, 2);
			// Everything starts hidden; the fallback coroutine activates the canvas and Close
			// hides it again.
			canvasGameObject.SetActive(false);
			closeDO.SetActive(false);
			skipDO.SetActive(false);

			// Prefetches the ad list and button sprites at startup; its result object is
			// discarded, and a later fallback run retries whatever is still missing.
			instance.StartCoroutine(instance.DownloadAssets (new DownloadResult()));

		}


		if (!Advertisement.isInitialized) {
			Advertisement.Initialize(ID);
		}

	}

	/// <summary>
	/// Random.Range(0, 5) on ints returns 0 to 4, so the fallback runs on about one call in five,
	/// and on every call while Unity Ads is not initialized; the callback goes to whichever path
	/// runs.
	/// </summary>
	public static void Show(System.Action _callBack = null, AdsType _type = AdsType.Skipable)
	{
		Initialize();

		int rNum = UnityEngine.Random.Range(0, 5);

		if (rNum == 0 || !Advertisement.isInitialized ) 
			instance.ShowAlnobexGamesAds(_callBack);
		else
			instance.ShowAds(_callBack, _type);

	}

	/// <summary>
	/// Starts the fallback sequence without updating the show counters or setting customCallback.
	/// </summary>
	public static void ShowAlnobexGames()
	{
		Initialize();

		if (instance != null)
			instance.StartCoroutine (instance.AlnobexGamesCoroutine ());
	}

	/// <summary>
	/// Works only while a VideoPlayer exists: updates the seconds-left label, advances the skip
	/// ring, switches to the still image when playback stops after skip unlocked, and aborts a
	/// prepare that takes too long.
	/// </summary>
	void Update()
	{

		if (player != null) {
			//playing

			if (player.isPlaying && player.clip != null) {
				// Uses the clip length when a clip is set; for a URL source the length comes from
				// frameCount / frameRate instead, e.g. 900 frames at 30 fps with time 12.4 shows
				// 30 - 12.4 = 17.6, rounded to 18.
				double l = player.clip.length;
				remaingText.text = Mathf.Round((float)l - (float)player.time).ToString();
			} else if (player.isPlaying) {
				float d = (float)player.frameCount / player.frameRate;
				remaingText.text = Mathf.Round(d - (float)player.time).ToString();
			}

			// While skip is locked the ring grows with unscaled time since the started event; e.g.
			// 2.5 s of 5 gives half a ring, and at 5 s the button turns white and unlocks.
			if (player.isPlaying && skip.gameObject.activeSelf && !skip.interactable) {

				float time = Time.unscaledTime - videoStartTime;
				float per = Mathf.Clamp (time / skipTime, 0f, 1f);

				skipFill.fillAmount = per;

				if (per >= 1f) {
					skipImage.color = Color.white;
					skip.interactable = true;
				}

			} else if (!player.isPlaying && skip.gameObject.activeSelf && skip.interactable ) {
				// Playback ended after skip unlocked, so it is treated as a skip and the still
				// image and close button appear.
				OnSkipClick ();
				return;
			}

			// prepareStart is -1 when nothing is pending, so this check only acts during a
			// prepare.
			if (prepareStart > 0f) {
				float time = Time.unscaledTime - prepareStart;
				if (time > 4f) {
					prepareStart = -1f;
					player.Stop ();
					Destroy (player);
					player = null;

					Console.Log ("Video Prepare TimeOut!");

					// Falls back to the still image, which was downloaded before the video began
					// preparing.
					OnSkipClick ();
				}
			}
		}

	}

	/// <summary>
	/// Ends the video stage for a skip press, video end, prepare timeout, player error or missing
	/// video: destroys the player, shows adsTexture at its own aspect, then reveals close and makes
	/// the surface clickable.
	/// </summary>
	private static void OnSkipClick() 
	{
		loadingText.enabled = false;
		remaingImage.gameObject.SetActive (false);

		if (player != null) {
			player.Stop ();
			Destroy (player);

			player = null;
		}

		targetImage.texture = adsTexture;
		// In the fallback flow adsTexture is loaded before any call reaches this line.
		targetAspect.aspectRatio = (float)adsTexture.width / adsTexture.height;
		targetImage.color = Color.white;

		skip.interactable = false;
		skip.gameObject.SetActive (false);

		close.gameObject.SetActive (true);

		adsButton.interactable = true;

		// Clearing prepareStart keeps Update from running the timeout again.
		prepareStart = -1f;
	}

	private static void OnCloseClick ()
	{
		Close ();
	}

	/// <summary>
	/// Opens the chosen ad's store page; on Android storeLink uses the market scheme.
	/// </summary>
	private static void OnAdsClick ()
	{
		Application.OpenURL (storeLink);
	}

	/// <summary>
	/// Fires when playback actually begins: shows the countdown, hides the loading text, clears the
	/// prepare timeout, sizes the surface to the player texture and starts the skip timer from now.
	/// </summary>
	private static void OnVideoPlayerStarted (VideoPlayer source)
	{
		remaingImage.gameObject.SetActive (true);
		loadingText.enabled = false;
		prepareStart = -1f;

		// If texture is still null the surface keeps its previous texture and aspect.
		if (player.texture != null) {
			targetAspect.aspectRatio = (float)player.texture.width / player.texture.height;
			targetImage.texture = player.texture;
		}

		targetImage.color = Color.white;
		videoStartTime = Time.unscaledTime;

		skip.interactable = false;
		skipImage.color = Color.grey;
		skip.gameObject.SetActive (true);
	}

	/// <summary>
	/// Plays once prepared; clearing prepareStart first keeps Update from stopping a video that
	/// prepared in time.
	/// </summary>
	private static void OnVideoPlayerPrepareCompleted (VideoPlayer source)
	{
		if (player != null && !player.isPlaying) {
			prepareStart = -1f;
			player.Play ();
		}
	}

	/// <summary>
	/// Any player error drops through to the still image.
	/// </summary>
	private static void OnVideoPlayerError (VideoPlayer source, string message)
	{
		Console.Log ("VideoPlayerError: " + message);
		OnSkipClick ();
	}

	/// <summary>
	/// Unity Ads path: the callback runs for any ShowResult, finished, skipped or failed, since the
	/// result is not inspected.
	/// </summary>
	public void ShowAds (System.Action _callBack = null, AdsType _type = AdsType.Skipable)
	{
		_lastShow = Time.unscaledTime;
		_showCount++;

		string placementId = PlacementID(_type);
		ShowOptions options = new ShowOptions();
		options.resultCallback = (sh) => 
		{
			if (_callBack != null)
			{
				_callBack();
			}
		};

		Advertisement.Show(placementId, options);
	}

	/// <summary>
	/// Fallback entry: records the show and stores the callback for Close to invoke later.
	/// </summary>
	public void ShowAlnobexGamesAds (System.Action _callBack = null)
	{
		_lastShow = Time.unscaledTime;
		_showCount++;

		customCallback = _callBack;
		StartCoroutine (AlnobexGamesCoroutine ());
	}

	/// <summary>
	/// Runs the fallback once; the while (true) loop exists only so each failure can break to the
	/// end. It shows the loading screen, ensures the list and sprites, picks an ad, loads its
	/// image, then either prepares its video or goes straight to the still image.
	/// </summary>
	IEnumerator AlnobexGamesCoroutine ()
	{
		if (loadingFont == null)
			loadingFont = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;


		DownloadResult result = new DownloadResult ();
		loadingText.font = loadingFont;
		remaingText.font = loadingFont;
		loadingText.text = loadingTitle;
		loadingText.enabled = true;
		remaingImage.gameObject.SetActive (false);
		skip.gameObject.SetActive (false);
		close.gameObject.SetActive (false);
		canvas.gameObject.SetActive (true);

		while (true) {

			// Waits for a startup DownloadAssets still in progress, then runs one itself, which
			// skips anything already loaded.
			while (isDownloadRun) {
				yield return new WaitForEndOfFrame ();
			}

			yield return StartCoroutine (DownloadAssets (result));
			// Each failure goes through OnCustomError, which closes the canvas and fires the
			// callback.
			if (!result.isSucces) {
				OnCustomError ("Ring Sprite Dpwnload Error!"); 
				break;
			}

			//Pick Ads Data
			if (fullGameList == null || fullGameList.Count == 0) {
				OnCustomError ("No Ads List!"); 
				break;
			}

			// Starts a new round holding every index.
			if (gameList.Count == 0) {
				gameList = new List<int> ();
				for (int i = 0; i < fullGameList.Count; i++) {
					gameList.Add (i);
				}
			}

			int ri = UnityEngine.Random.Range (0, gameList.Count);
			AdsData gameData = fullGameList [gameList [ri]];

			// When one index remains, the next round's other indices are added before removal, so
			// the last ad of a round cannot open the next. E.g. with 3 ads and [2] left: pick 2,
			// the list becomes [2, 0, 1], and removal leaves [0, 1].
			if (gameList.Count == 1) {
				for (int i = 0; i < fullGameList.Count; i++) {
					if (i != gameList [0])
						gameList.Add (i);
				}
			} 

			gameList.RemoveAt (ri);

			//Ads Imaqe URL PARSE
			string adsImagePath = baseURL + gameData.image;

			// The image gets a 4-second timeout; the previous texture is destroyed only after the
			// new one succeeds.
			yield return StartCoroutine (Download(adsImagePath, result, 4f));
			if (result.isSucces) {
				if (adsTexture != null)
					Destroy (adsTexture);
				adsTexture = result.www.texture;
			} else {
				OnCustomError ("AdsImg Download Error!"); 
				break;
			}

			//Ads Store URL PARSE
			storeLink = playStoreBrowserBase;
			if (Application.platform == RuntimePlatform.Android)
				storeLink = playStoreBase;
			
			storeLink += gameData.id;

			//Ads Video URL PARSE
			if (!string.IsNullOrEmpty(gameData.video)) {
				string adsVideoPath = baseURL + gameData.video;

				// CheckNetFile only probes that the video URL starts answering within 1 second;
				// the player then streams the URL itself.
				yield return StartCoroutine (CheckNetFile(adsVideoPath, result, 1f));
				if (result.isSucces) {
					player = go.AddComponent<VideoPlayer> ();
					player.renderMode = VideoRenderMode.RenderTexture;
					player.playOnAwake = false;
					player.aspectRatio = VideoAspectRatio.NoScaling;
					player.errorReceived += OnVideoPlayerError;
					player.prepareCompleted += OnVideoPlayerPrepareCompleted;
					player.started += OnVideoPlayerStarted;

					player.source = VideoSource.Url;
					player.url = adsVideoPath;
					// Routes track 0 to videoAudio, whose ignoreListenerPause lets it play while
					// AudioListener.pause silences the game below.
					player.controlledAudioTrackCount = 1;
					player.audioOutputMode = VideoAudioOutputMode.AudioSource;
					player.SetTargetAudioSource(0, videoAudio);
					videoAudio.volume = 1f;
					player.EnableAudioTrack(0, true);

					skipFill.fillAmount = 0f;
					skip.interactable = false;
					skipImage.color = Color.grey;
					skip.gameObject.SetActive (true);

					// Starts the 4-second prepare timeout watched by Update; playback begins in
					// OnVideoPlayerPrepareCompleted.
					prepareStart = Time.unscaledTime;
					player.Prepare ();
					AudioListener.pause = true;
				} else {
					// Without a reachable video the still image shows at once.
					AudioListener.pause = true;
					OnSkipClick ();
					break;
				}
			} else {
				AudioListener.pause = true;
				OnSkipClick ();
				break;
			}
			break;
		}

		yield return new WaitForEndOfFrame ();

	}

	/// <summary>
	/// Fetches, in order, the ad list and the skip, close and ring sprites, skipping each one
	/// already present; the first failure stops the rest and writes false to _result. A separate
	/// local result carries each download, and isDownloadRun brackets the whole run.
	/// </summary>
	IEnumerator DownloadAssets ( DownloadResult _result)
	{
		DownloadResult result = new DownloadResult ();
		while (true) {

			//Download Ads List

			isDownloadRun = true;

			// The list is reloaded only when empty; it is created empty before the request, so a
			// failed fetch is retried on the next run.
			if (fullGameList == null || fullGameList.Count < 1) {
				fullGameList = new List<AdsData> ();
				string adsURL = baseURL + "ads.txt";

				yield return StartCoroutine (Download (adsURL, result, 4f));
				if (result.isSucces) {

					string data = result.www.text;

					try {
						using (MemoryStream ms = new MemoryStream (result.www.bytes)) {
							using (StreamReader reader = new StreamReader (ms)) {
								data = reader.ReadToEnd ();
							}
						}
					} catch (Exception) {


					}

					// Normalizes CRLF to LF before splitting, so lists saved with Windows line
					// endings parse the same.
					data = data.Replace ("\r", string.Empty);
					string[] arr = data.Split (new char[]{ '\n' });
					foreach (string line in arr) {
						fullGameList.Add (new AdsData (line));
					}

					// Drops invalid lines, including the blank one a trailing newline produces,
					// and the entry matching gameStoreID; i-- revisits the index that shifted
					// down.
					for (int i = 0; i < fullGameList.Count; i++) {
						if (!fullGameList [i].isValid) {
							fullGameList.RemoveAt (i);
							i--;
							continue;
						}

						if (fullGameList [i].id == gameStoreID) {
							fullGameList.RemoveAt (i);
							i--;
							continue;
						}
					}
				} else {
					_result.isSucces = false;
					break;
				}
			}

			if (skipSprite == null) {
				yield return StartCoroutine (Download(skipURL, result, 4f));
				if (result.isSucces) {
					Texture2D tex = result.www.texture;
					skipSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
					skipImage.sprite = skipSprite;
				} else {
					_result.isSucces = false;
					break;
				}
			}

			if (closeSprite == null) {
				yield return StartCoroutine (Download(closeURL, result, 4f));
				if (result.isSucces) {
					Texture2D tex = result.www.texture;
					closeSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
					closeImage.sprite = closeSprite;
				} else {
					_result.isSucces = false;
					break;
				}
			}

			if (ringSprite == null) {
				yield return StartCoroutine (Download(ringURL, result, 4f));
				if (result.isSucces) {
					Texture2D tex = result.www.texture;
					ringSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
					// One ring sprite backs the close circle, both skip layers and the countdown
					// circle.
					closeFill.sprite = ringSprite;
					skipFill.sprite = ringSprite;
					remaingImage.sprite = ringSprite;
					skipFillGrey.sprite = ringSprite;
				} else {
					_result.isSucces = false;
					break;
				}
			}

			_result.isSucces = true;
			break;
		}

		// Cleared on every exit, success or failure, so a waiting fallback coroutine can proceed.
		isDownloadRun = false;

		yield return new WaitForEndOfFrame ();
	}

	/// <summary>
	/// Hides the ad, resumes game audio, then invokes and clears the stored callback so it fires at
	/// most once per store.
	/// </summary>
	static void Close ()
	{
		remaingImage.gameObject.SetActive (false);
		targetImage.texture = null;
		targetImage.color = Color.clear;
		canvas.gameObject.SetActive (false);
		adsButton.interactable = false;
		close.gameObject.SetActive (false);

		AudioListener.pause = false;

		if (customCallback != null) {
			customCallback ();
			customCallback = null;
		}
	}

	/// <summary>
	/// Fetches a URL with WWW, polling each frame until done, an error appears, or _timeOut seconds
	/// of unscaled time pass; a timeout disposes the request. On success the live WWW is handed
	/// back in _result for the caller to read, and a zero or negative _timeOut waits indefinitely.
	/// </summary>
	IEnumerator Download (string _url, DownloadResult _result, float _timeOut = 4f)
	{
		WWW www = new WWW (_url);
		float timer = 0f;
		while (!www.isDone && string.IsNullOrEmpty (www.error)) {
			yield return new WaitForEndOfFrame ();

			if (_timeOut > 0f) {
				timer += Time.unscaledDeltaTime;
				if (timer > _timeOut) {
					www.Dispose ();
					www = null;
					break;
				}
			}
		}

		if (www == null) {
			_result.www = null;
			_result.isSucces = false;
		} else if (string.IsNullOrEmpty (www.error)) {
			_result.www = www;
			_result.isSucces = true;
		} else {
			_result.www = null;
			_result.isSucces = false;
		} 

		yield return new WaitForEndOfFrame ();
	}

	/// <summary>
	/// Reports the URL as reachable once any bytes arrive, progress rises or the request completes
	/// within _timeOut seconds; an error or timeout reports false. Every exit disposes the request,
	/// so no data is kept.
	/// </summary>
	IEnumerator CheckNetFile (string _url, DownloadResult _result, float _timeOut = 1f)
	{
		WWW www = new WWW (_url);
		bool isOk = true;
		float timer = 0f;
		while (www.bytesDownloaded < 1) {
			yield return new WaitForEndOfFrame ();
		
			if (www == null) {
				isOk = false;
				break;
			}

			if (!string.IsNullOrEmpty (www.error)) {
				www.Dispose ();
				isOk = false;
				www = null;
				break;
			}

			if (www.isDone) {
				www.Dispose ();
				www = null;
				break;
			}

			if (www.progress > 0f) {
				www.Dispose ();
				www = null;
				break;
			}

			if (_timeOut > 0f) {
				timer += Time.unscaledDeltaTime;
				if (timer > _timeOut) {
					www.Dispose ();
					isOk = false;
					www = null;
					break;
				}
			}

		}

		if (www != null) {
			www.Dispose ();
			www = null;
		}

		_result.isSucces = isOk;

		yield return new WaitForEndOfFrame ();
	}

	/// <summary>
	/// Logs and closes, so a fallback failure still fires the caller's callback.
	/// </summary>
	private static void OnCustomError(string _msg) {
		Console.Log ("Alnobex Games Ads Error: " + _msg);
		Close ();
	}
}
