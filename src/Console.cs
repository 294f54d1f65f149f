/*
 * Shows log lines and a frame-rate box on a screen-space UI canvas that is built on first use and
 * kept across scene loads. Settings live in static fields behind static properties. Each setter
 * stores its value and, once the canvas exists, pushes it to the UI, so values set earlier are
 * applied when Init runs and reassigns every property to itself. Log turns its argument into one
 * line of text, adds a LogObject entry under a vertical layout group and trims the oldest entries.
 * The Console component that Init adds runs Update each frame to refresh the FPS text and to fade
 * and remove old entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Console : MonoBehaviour
{
    public static bool showTime = false;
    public static bool animateLog = false;

    /// <summary>
    /// Seconds an entry stays before Update removes it, counted on a timer that gains at most 0.05
    /// per frame; at 10 FPS a setting of 10 lasts 200 frames, which is 20 seconds.
    /// </summary>
    public static float hideTime = 10.0f;
    public static int maxLog = 5;

    public static bool LogUnityConsole = true;

    private static Color _fontColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    private static Color _backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);

    private static bool _showFPS = false;
    private static bool _enable = false;
    private static int _logSize = 36;
    private static int _fpsSize = 40;

    /// <summary>
    /// The parity of an alignment's integer value decides whether new entries go last or first
    /// among the group's children; see LogAligment and OnTopBottomChanged.
    /// </summary>
    private static ConsoleAligment _fpsAlig = ConsoleAligment.RightTop;
    private static ConsoleAligment _logAlig = ConsoleAligment.LeftBottom;

    /// <summary>
    /// Unscaled seconds summed since the last FPS reading, so a changed time scale does not skew
    /// the figure.
    /// </summary>
    private static float fpsCounter = 0.0f;
    /// <summary>
    /// Frames between FPS readings; Update raises zero to one.
    /// </summary>
    public static uint fpsUpdateCount = 10;

    public static Font FontFamily
    {
        get
        {
            // Loaded lazily from Unity's built-in Arial, so after the font is set to null the next
            // read loads Arial again.
            if (_font == null)
            {
                _font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
            }

            return _font;
        }
        set
        {
            _font = value;

            // A null font is stored but not pushed to the UI; entries pick up Arial from the
            // getter at their next refresh.
            if (_font != null && IsInitialized)
            {
                fpsText.font = _font;
                RefreshTexts();
            }
        }
    }

    public static Color FontColor
    {
        get
        {
            return _fontColor;
        }
        set
        {
            _fontColor = value;

            if (IsInitialized)
            {
                fpsText.color = _fontColor;
                RefreshTexts();
            }
        }
    }

    public static Color BackgroundColor
    {
        get
        {
            return _backgroundColor;
        }
        set
        {
            _backgroundColor = value;

            if (IsInitialized)
            {
                fpsImage.color = _backgroundColor;
                RefreshTexts();
            }
        }
    }

    public static bool ShowFPS
    {
        get
        {
            return _showFPS;
        }
        set
        {
            // Setting the flag, even to false, builds the canvas first, so the FPS box exists to
            // be shown or hidden.
            Init();
            _showFPS = value;

            if (IsInitialized)
            {
                fpsGO.SetActive(_showFPS);
            }
        }
    }

    public static bool ShowLog
    {
        get
        {
            return _enable;
        }
        set
        {
            _enable = value;
            Init();

            if (IsInitialized)
            {
                groupGO.SetActive(_enable);
            }
        }
    }

    public static int LogSize
    {
        get
        {
            return _logSize;
        }
        set
        {
            // Values below one are raised to one; the size sets each entry's height and text
            // inset, which Refresh applies.
            _logSize = Mathf.Max(1, value);

            if (IsInitialized)
            {
                RefreshTexts();
            }
        }
    }

    public static int FpsSize
    {
        get
        {
            return _fpsSize;
        }
        set
        {
            _fpsSize = value;

            if (IsInitialized)
            {
                // The box is three times as wide as it is tall: 40 gives 120 by 40.
                fpsImage.rectTransform.sizeDelta = new Vector2(_fpsSize * 3, _fpsSize);
            }
        }
    }

    public static Sprite Background
    {
        get
        {
            return bgs;
        }
        set
        {
            bgs = value;

            if (IsInitialized)
            {
                RefreshTexts();
            }
        }
    }

    public static Material ImageMaterial
    {
        get
        {
            return _imgMat;
        }
        set
        {
            _imgMat = value;
            if (IsInitialized)
            {
                RefreshTexts();
            }
        }
    }

    public static ConsoleAligment FpsAligment
    {
        get
        {
            return _fpsAlig;
        }
        set
        {
            _fpsAlig = value;

            if (IsInitialized)
            {
                // Pivot and both anchors go to the same corner with zero offset, so the box sits
                // flush in that corner at any screen size.
                if (value == ConsoleAligment.LeftBottom)
                {
                    fpsImage.rectTransform.pivot = new Vector2(0.0f, 0.0f);
                    fpsImage.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
                    fpsImage.rectTransform.anchorMax = new Vector2(0.0f, 0.0f);
                    fpsImage.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
                }
                else if (value == ConsoleAligment.RightBottom)
                {
                    fpsImage.rectTransform.pivot = new Vector2(1.0f, 0.0f);
                    fpsImage.rectTransform.anchorMin = new Vector2(1.0f, 0.0f);
                    fpsImage.rectTransform.anchorMax = new Vector2(1.0f, 0.0f);
                    fpsImage.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
                }
                else if (value == ConsoleAligment.LeftTop)
                {
                    fpsImage.rectTransform.pivot = new Vector2(0.0f, 1.0f);
                    fpsImage.rectTransform.anchorMin = new Vector2(0.0f, 1.0f);
                    fpsImage.rectTransform.anchorMax = new Vector2(0.0f, 1.0f);
                    fpsImage.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
                }
                else if (value == ConsoleAligment.RightTop)
                {
                    fpsImage.rectTransform.pivot = new Vector2(1.0f, 1.0f);
                    fpsImage.rectTransform.anchorMin = new Vector2(1.0f, 1.0f);
                    fpsImage.rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
                    fpsImage.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
                }
            }
        }
    }

    public static ConsoleAligment LogAligment
    {
        get
        {
            return _logAlig;
        }
        set
        {
            // The old value is read before it is overwritten so that the parity check below can
            // tell whether the entry order must flip.
            int a = (int)_logAlig;
            int b = (int)value;
            _logAlig = value;

            if (IsInitialized)
            {
                if (a % 2 != b % 2)
                {
                    OnTopBottomChanged();
                }

                // Only the upper or lower part of the group's child alignment varies here; the
                // left or right side shows through each entry's text alignment, which Refresh
                // sets.
                if (value == ConsoleAligment.LeftBottom)
                {
                    group.childAlignment = TextAnchor.LowerLeft;
                }
                else if (value == ConsoleAligment.RightBottom)
                {
                    group.childAlignment = TextAnchor.LowerLeft;
                }
                else if (value == ConsoleAligment.LeftTop)
                {
                    group.childAlignment = TextAnchor.UpperLeft;
                }
                else if (value == ConsoleAligment.RightTop)
                {
                    group.childAlignment = TextAnchor.UpperLeft;
                }

                RefreshTexts();
            }
        }
    }

    private static bool IsInitialized
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed Console component as missing,
            // so the next Init builds a new canvas.
            return instance != null;
        }
    }

    public static Camera MainCamera
    {
        get
        {
            return _camera;
        }
        set
        {
            _camera = value;

            if (IsInitialized)
            {
                canvas.worldCamera = _camera;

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

    private static void Init()
    {
        if (IsInitialized)
        {
            return;
        }

        go = new GameObject("_CONSOLE");
        // The root survives scene loads, so the entries and the FPS box stay across scenes.
        DontDestroyOnLoad(go);

        canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order draws this canvas above canvases with lower orders.
        canvas.sortingOrder = 32500;

        scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
        // The canvas scales with screen size against a 1600 by 900 reference, so sizes such as
        // LogSize and FpsSize are in reference units.
        scaler.referenceResolution = new Vector2(1600.0f, 900.0f);

        // instance is set before the property self-assignments below, so setters that call Init
        // return at once instead of recursing.
        instance = go.AddComponent<Console>();

        groupGO = new GameObject("_LOGS");
        groupGO.transform.SetParent(go.transform);
        group = groupGO.AddComponent<VerticalLayoutGroup>();
        group.childAlignment = TextAnchor.LowerLeft;
        group.childForceExpandHeight = false;
        group.childControlHeight = false;
        group.childForceExpandWidth = true;
        group.childControlWidth = true;

        // The group stretches over the whole canvas; entries stack from the edge chosen by
        // LogAligment.
        groupRect = groupGO.GetComponent<RectTransform>();
        groupRect.pivot = new Vector2(0.0f, 0.0f);
        groupRect.anchorMin = new Vector2(0.0f, 0.0f);
        groupRect.anchorMax = new Vector2(1.0f, 1.0f);
        groupRect.anchoredPosition = new Vector2(0.0f, 0.0f);
        groupRect.sizeDelta = new Vector2(0.0f, 0.0f);


        fpsGO = new GameObject("_FPS_LOG");
        fpsGO.transform.SetParent(go.transform);
        fpsImage = fpsGO.AddComponent<Image>();
        fpsImage.rectTransform.pivot = new Vector2(1.0f, 1.0f);
        fpsImage.rectTransform.anchorMin = new Vector2(1.0f, 1.0f);
        fpsImage.rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
        fpsImage.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);

        GameObject fpsTextGO = new GameObject("_FPS_TEXT");
        fpsTextGO.transform.SetParent(fpsGO.transform);
        fpsText = fpsTextGO.AddComponent<Text>();
        fpsText.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
        fpsText.rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
        fpsText.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
        fpsText.rectTransform.sizeDelta = new Vector2(0.0f, 0.0f);
        fpsText.resizeTextMinSize = 1;
        fpsText.resizeTextMaxSize = 100;
        fpsText.resizeTextForBestFit = true;
        fpsText.alignment = TextAnchor.MiddleCenter;

        // Each property is assigned its own stored value so that its setter, now that
        // IsInitialized is true, applies settings made before the canvas existed.
        FpsSize = FpsSize;
        FontFamily = FontFamily;
        ShowFPS = ShowFPS;
        ShowLog = ShowLog;
        BackgroundColor = BackgroundColor;
        FontColor = FontColor;
        LogAligment = LogAligment;
        FpsAligment = FpsAligment;
        LogSize = LogSize;
        MainCamera = MainCamera;
        Background = Background;
        ImageMaterial = ImageMaterial;
    }

    public static void Log(object _object)
    {
        Init();
        LogObject logObj = new LogObject();
        string val = ToStr(_object);

        logObj.text.text = val;
        // Entries go last among siblings for odd alignment values and first for even ones.
        logObj.SetParent(group.transform, (int)LogAligment % 2 != 0);

        // Oldest entry is dropped before adding, keeping at most maxLog entries; with maxLog at
        // zero or below, each call removes the entry there is and then adds one, so one line stays.
        if (currentLogs.Count >= maxLog && currentLogs.Count > 0)
        {
            currentLogs[0].Delete();
            currentLogs.RemoveAt(0);
        }
        currentLogs.Add(logObj);

        if (LogUnityConsole)
        {
            UnityEngine.Debug.Log(val);
        }
    }

    public static void Log(string _format, params object[] _objects)
    {
        Init();
        StringBuilder builder = new StringBuilder(_format);

        if (_objects != null)
        {
            for (int i = 0; i < _objects.Length; i++)
            {
                // Placeholders are replaced as plain text, not through string.Format: "{0} of {1}"
                // with 3 and an int array of 1 and 2 gives "3 of [1,2]", while forms such as
                // {0:F2} stay as written.
                builder.Replace("{" + i + "}", ToStr(_objects[i]));
            }
        }

        LogObject logObj = new LogObject();
        string val = builder.ToString();
        logObj.text.text = val;
        logObj.SetParent(group.transform, (int)LogAligment % 2 != 0);

        if (currentLogs.Count >= maxLog && currentLogs.Count > 0)
        {
            currentLogs[0].Delete();
            currentLogs.RemoveAt(0);
        }
        currentLogs.Add(logObj);

        if (LogUnityConsole)
        {
            UnityEngine.Debug.Log(val);
        }
    }

    /// <summary>
    /// Turns any value into one display line: null becomes NULL and collections become bracketed
    /// comma lists built recursively, so a list of 1, null and "a" gives [1,NULL,a].
    /// </summary>
    private static string ToStr(object _object)
    {
        if (_object == null)
        {
            return "NULL";
        }

        StringBuilder builder = new StringBuilder();

        if (_object is System.Collections.ICollection)
        {
            System.Collections.ICollection objs = (System.Collections.ICollection)_object;

            builder.Append("[");
            int j = 0;

            foreach (object o in objs)
            {
                builder.Append(ToStr(o));

                if (j < objs.Count - 1)
                {
                    builder.Append(",");
                }

                j++;
            }

            builder.Append("]");

            // Collections return before the escaping below, but each element has already been
            // escaped by its own recursive call.
            return builder.ToString();
        }
        else
        {
            builder.Append(_object.ToString());
        }

        // Line breaks become a visible \n and tabs become four spaces, so each entry stays on one
        // line.
        builder.Replace("\n", "\\n");
        builder.Replace("\r", string.Empty);
        builder.Replace("\t", "    ");

        return builder.ToString();
    }

    public void Update()
    {
        fpsCounter += Time.unscaledDeltaTime;

        // The counter is unsigned, so this only catches zero, which would make the modulo below
        // divide by zero.
        if (fpsUpdateCount <= 0)
        {
            fpsUpdateCount = 1;
        }

        // During the application's first fpsUpdateCount frames the average covers all frames so
        // far. After that a reading is taken on every fpsUpdateCount-th frame and the sum
        // restarts: 10 frames in 0.2 seconds shows 50 FPS.
        if (Time.frameCount < fpsUpdateCount && Time.frameCount > 0)
        {
            float fps = Time.frameCount / fpsCounter;
            fpsText.text = Mathf.Round(fps).ToString() + " FPS";
        }
        else if (Time.frameCount % fpsUpdateCount == 0)
        {
            float fps = fpsUpdateCount / fpsCounter;
            fpsText.text = Mathf.Round(fps).ToString() + " FPS";
            fpsCounter = 0.0f;
        }

        if (currentLogs.Count == 0)
        {
            return;
        }

        // A copy is iterated because entries are removed from currentLogs inside the loop.
        List<LogObject> copyLog = new List<LogObject>(currentLogs);

        for (int i = 0; i < copyLog.Count; i++)
        {
            // Entries whose GameObject has already been destroyed are only dropped from the list.
            if (copyLog[i].gameObject == null)
            {
                currentLogs.Remove(copyLog[i]);
                continue;
            }

            // Each frame adds at most 0.05 seconds, so one long hitch does not expire all entries
            // at once.
            copyLog[i].hideTimer += Mathf.Min(0.05f, Time.unscaledDeltaTime);

            if (copyLog[i].hideTimer > Console.hideTime)
            {
                copyLog[i].Delete();
                currentLogs.Remove(copyLog[i]);
            }
            else if (Console.animateLog)
            {
                Color a = Console.BackgroundColor;
                a.a = 0;
                Color f = Console.FontColor;
                f.a = 0;
                // The fade runs linearly over hideTime towards transparent versions of the current
                // colours: with hideTime 10 and a timer of 5, a background alpha of 0.5 shows as
                // 0.25.
                float time =  copyLog[i].hideTimer / Console.hideTime;

                copyLog[i].bgImage.color = Color.Lerp(Console.BackgroundColor, a, time);
                copyLog[i].text.color = Color.Lerp(Console.FontColor, f, time);
            }
        }
    }

    static void OnTopBottomChanged()
    {
        // Calling SetParent on entries oldest first moves each one to the end or the start in
        // turn. The newest therefore ends up last for odd values and first for even ones, matching
        // where Log places new entries.
        bool up = (int)LogAligment % 2 != 0;

        for (int i = 0; i < currentLogs.Count; i++)
        {
            currentLogs[i].SetParent(group.transform, up);
        }
    }

    static void RefreshTexts()
    {
        if (fpsImage != null)
        {
            fpsImage.sprite = bgs;
            fpsImage.material = _imgMat;
        }

        for (int i = 0; i < currentLogs.Count; i++)
        {
            currentLogs[i].Refresh();
        }
    }

    /// <summary>
    /// Live entries in the order they were logged, oldest at index 0.
    /// </summary>
    static List<LogObject> currentLogs = new List<LogObject>();

    /// <summary>
    /// One on-screen log line: a root GameObject with the background Image and a child holding the
    /// Text, owned through currentLogs and removed with Delete.
    /// </summary>
    class LogObject : UnityEngine.Object
    {
        public GameObject gameObject;
        public GameObject textGO;
        public Text text;
        public Image bgImage;

        public float hideTimer;

        public LogObject()
        {
            gameObject = new GameObject("_LOG");
            bgImage = gameObject.AddComponent<Image>();

            textGO = new GameObject("_TEXT");
            textGO.transform.SetParent(gameObject.transform);
            text = textGO.AddComponent<Text>();

            bgImage.rectTransform.pivot = new Vector2(0.0f, 0.0f);
            bgImage.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
            // The background is anchored along the bottom edge with LogSize as its height; the
            // layout group sets the width because it controls child width but not height.
            bgImage.rectTransform.anchorMax = new Vector2(1.0f, 0.0f);
            bgImage.rectTransform.sizeDelta = new Vector2(0.0f, Console._logSize);

            text.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            text.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
            text.rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
            text.resizeTextMinSize = 1;
            text.resizeTextMaxSize = 100;
            text.resizeTextForBestFit = true;
            Refresh();
        }

        public void SetParent(Transform _transform, bool _setLast)
        {
            gameObject.transform.SetParent(_transform);
            // SetParent keeps the world scale, so under a scaled canvas the local scale would
            // drift from one; resetting it keeps entries at reference size.
            gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            bgImage.rectTransform.sizeDelta = new Vector2(0.0f, Console._logSize);
            // The text rect is smaller than the background by a fifth of LogSize in width and a
            // tenth in height: 36 gives 7.2 and 3.6.
            text.rectTransform.sizeDelta = new Vector2(-Console._logSize / 5.0f, -Console._logSize / 10.0f);

            if (_setLast)
            {
                gameObject.transform.SetAsLastSibling();
            }
            else
            {
                gameObject.transform.SetAsFirstSibling();
            }
        }

        /// <summary>
        /// Reapplies every current setting, so any setter can restyle all entries through
        /// RefreshTexts.
        /// </summary>
        public void Refresh()
        {
            text.font = Console.FontFamily;
            text.color = Console.FontColor;
            bgImage.rectTransform.sizeDelta = new Vector2(0.0f, Console._logSize);
            text.rectTransform.sizeDelta = new Vector2(-Console._logSize / 5.0f, -Console._logSize / 10.0f);
            text.rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);

            text.alignment = Console.LogAligment == ConsoleAligment.LeftTop || Console.LogAligment == ConsoleAligment.LeftBottom ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;

            bgImage.color = Console.BackgroundColor;
            bgImage.material = Console._imgMat;
            bgImage.sprite = Console.bgs;
        }

        public void Delete()
        {
            // Destroying the root also removes the child text object.
            UnityEngine.Object.Destroy(gameObject);
            UnityEngine.Object.Destroy(this);
        }
    }

    private static GameObject go;
    private static Canvas canvas;
    private static CanvasScaler scaler;

    private static VerticalLayoutGroup group;
    private static RectTransform groupRect;
    private static GameObject groupGO;

    private static GameObject fpsGO;
    private static Image fpsImage;
    private static Text fpsText;

    private static Console instance;
    private static Camera _camera;
    private static Font _font;
    private static Sprite bgs;
    private static Material _imgMat;
}
