// The start's scenes: what the Unity player would load from the scene files, which this game does not have.
// Scene 0 is the Loader's intro, scene 1 the menus and the game; both are built under inactive roots, their
// fields filled and their handlers wired, then activated as a scene load would. The art is blank placeholders.
// Find and Show address objects by path: "Root/Child/...", where a segment "#N" takes the N-th child.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// A blank 4x4 sprite made again by each Begin; every image built here and the Loader's three
    /// sprite fields share it.
    /// </summary>
    static Sprite white;
    static Font font;
    static Material uiMaterial;
    /// <summary>
    /// The inactive roots made by Root since the last Begin; End activates them in creation order
    /// and then empties the list.
    /// </summary>
    static List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// Hands Engine the builder for each scene index, so Engine.LoadScene(0) or LoadScene(1) runs
    /// the matching method; Program calls this before loading scene 0.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene(0, BuildScene0);
        Engine.RegisterScene(1, BuildScene1);
    }

    // Scene 0: a camera and the Loader with the intro's images (logo, green glow, sweeping glow, black mask).
    public static void BuildScene0()
    {
        Begin();
        AddCamera();
        // The Loader's canvas is a root, so it stays inactive until End, and Loader wakes with all
        // its fields already set below.
        GameObject canvas = Root("Loader");
        AddCanvas(canvas, 0);
        Loader loader = canvas.AddComponent<Loader>();
        loader.logo = AddImage("Logo", canvas.transform, Color.white);
        loader.glowLogo = AddImage("GlowLogo", canvas.transform, new Color(0, 1, 0, 1));
        loader.glow = AddImage("Glow", canvas.transform, new Color(0, 1, 0, 1));
        // The mask is added last, so it is the last sibling and draws over the logo and both
        // glows.
        loader.mask = AddImage("Mask", canvas.transform, Color.black);
        loader.font = font;
        loader.buttonSpirte = white;
        loader.indicatorSprite = white;
        loader.whieSprite = white;
        loader.defaultUI = uiMaterial;
        // ColorBlock is a struct, so the three colours are changed on a copy of the default and
        // the whole copy is then assigned to the Loader.
        ColorBlock colors = ColorBlock.defaultColorBlock;
        colors.normalColor = new Color(0, 0.5f, 0, 0.75f);
        colors.highlightedColor = new Color(0, 0.7f, 0, 0.75f);
        colors.pressedColor = new Color(0, 1, 0, 0.75f);
        loader.buttonColors = colors;
        // One second of silence: Clip makes 44100 mono samples.
        loader.logoClip = Clip("logo", 1f);
        End();
    }

    // Scene 1: camera with its effects, fog, event system, sound, the tutorial arrow and the menu screens.
    public static void BuildScene1()
    {
        Begin();
        Camera camera = AddCamera();
        // The aspect component is given a list holding only this same camera.
        camera.gameObject.AddComponent<CameraAspect>().targetCameras = new List<Camera> { camera };
        camera.gameObject.AddComponent<Pointer>().ignoredCameras = new List<Camera>();
        camera.gameObject.AddComponent<Adjument>().effectShader = Shader.Find("Hidden/Adjustment");
        camera.gameObject.AddComponent<BlurEffect>().effectShader = Shader.Find("Hidden/Blur");

        GameObject fog = Root("Fog");
        // The renderer and its material exist before Fog is added, and Fog wakes only in End, once
        // the whole scene is built.
        fog.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Transparent"));
        fog.AddComponent<Fog>();

        Root("EventSystem").AddComponent<EventSystem>();

        AudioManager audio = Root("AudioManager").AddComponent<AudioManager>();
        // The second list holds the same two names that Menu.Start passes to mixer.SetFloat from
        // the saved settings.
        audio.mixer = AudioMixer.Create("Mixer", new[] { "Master", "Music", "FX" }, new[] { "FX", "Music" });
        audio.defaultGroupIndex = 2; // sounds go to FX unless a group is given

        GameObject tutorial = Root("Tutorial");
        // Sorting order 10 is above the Menu canvas's 0, so the arrow and its message draw over
        // every screen.
        AddCanvas(tutorial, 10);
        Arrow arrow = Node("Arrow", tutorial.transform).AddComponent<Arrow>();
        arrow.image = AddImage("Image", arrow.transform, Color.white);
        GameObject message = Node("Message", tutorial.transform);
        arrow.msgGO = message.GetComponent<RectTransform>();
        // A null key adds no Languages component, so the arrow's message text is left for code to
        // set.
        arrow.msg = AddText("Text", message.transform, null);

        GameObject menuRoot = Root("Menu");
        AddCanvas(menuRoot, 0);
        // Menu wakes only when End activates this root, and its Awake then sets Menu.instance.
        menuRoot.AddComponent<Menu>();
        Transform menu = menuRoot.transform;

        MainMenu main = AddScreen("MainMenu", menu, "label_title").AddComponent<MainMenu>();
        Transform t = main.transform;
        AddButton("StartGame", t, "label_start_game", main.StartGame);
        AddButton("Options", t, "label_options", main.Options);
        AddButton("Records", t, "label_records", main.Records);
        AddButton("Credits", t, "label_credits", main.Credits);
        main.exitButton = AddButton("Exit", t, "label_exit", main.Exit);
        // The lambda reads Menu.instance only when clicked; during this build the new Menu has not
        // woken yet, so the static may not point at it. The purchase result is ignored.
        main.adsButton = AddButton("BuyNoAds", t, "label_remove_ads", () => Menu.instance.BuyNoAds(r => { })).gameObject;

        OptionsMenu options = AddScreen("Options", menu, "label_options").AddComponent<OptionsMenu>();
        t = options.transform;
        options.fx = AddToggle("FX", t, "label_fx", options.OnFxChanged);
        options.music = AddToggle("Music", t, "label_music", options.OnMusicChanged);
        options.tutorial = AddToggle("Tutorial", t, "label_tutorial", options.OnTutorialChanged);
        AddText("LanguageTitle", t, "label_language");
        GameObject lang = Node("Language", t);
        AddImage(lang, Color.white);
        options.lang = lang.AddComponent<Dropdown>();
        // Index 0 is English and 1 is Magyar, so "select Menu/Options/Language 1" sets the value
        // to Magyar.
        options.lang.options = new List<Dropdown.OptionData> { new Dropdown.OptionData("English"), new Dropdown.OptionData("Magyar") };
        // The listener is added after the options are filled, so filling the options cannot reach
        // OnLangChanged.
        options.lang.onValueChanged.AddListener(options.OnLangChanged);
        AddButton("NickName", t, "label_nickname", options.OnNickName);
        AddButton("Back", t, "label_back", options.OnBackButton);

        HighscoreMenu records = AddScreen("Records", menu, "label_records").AddComponent<HighscoreMenu>();
        t = records.transform;
        records.typeText = AddText("Type", t, null);
        records.highscores = Node("Scores", t);
        for (int i = 1; i <= 10; i++)
        {
            // The "00" format names the rows "01" to "10", so the first row is at
            // "Menu/Records/Scores/01".
            GameObject row = Node(i.ToString("00"), records.highscores.transform);
            AddImage(row, new Color(0, 0.3f, 0, 0.5f));
            AddText("Nth", row.transform, null);
            AddText("Name", row.transform, null);
            AddText("Score", row.transform, null);
        }
        records.winnerText = AddText("Winner", t, null);
        // Only the GameObject is kept, which is enough to show or hide it; its label comes from
        // the label_error key.
        records.error = AddText("Error", t, "label_error").gameObject;
        AddButton("Prev", t, "label_prev", records.PrevType);
        AddButton("Next", t, "label_next", records.NextType);
        AddButton("Refresh", t, "label_refresh", records.Refresh);
        AddButton("Back", t, "label_back", records.OnBackButton);

        Credits credits = AddScreen("Credits", menu, "label_credits").AddComponent<Credits>();
        AddText("Text", credits.transform, "label_credits_text");
        AddButton("Back", credits.transform, "label_back", credits.OnBackBUtton);

        EnterName enterName = AddScreen("EnterName", menu, "label_enter_name").AddComponent<EnterName>();
        GameObject input = Node("Input", enterName.transform);
        AddImage(input, Color.white);
        enterName.input = input.AddComponent<InputField>();
        enterName.input.onValueChanged.AddListener(enterName.OnValueChanged);
        enterName.okButton = AddButton("Ok", enterName.transform, "label_ok", enterName.OnOk);

        // A null title key gives this screen no Title child.
        BuildGameMenu(AddScreen("GameMenu", menu, null).transform);

        Finish finish = AddScreen("FinishMenu", menu, null).AddComponent<Finish>();
        // FinishMenu's title is made with a null key, so it has no Languages component and its
        // text is set by Finish.
        finish.title = AddText("Title", finish.transform, null);
        AddButton("Restart", finish.transform, "label_restart", finish.Restart);
        AddButton("Records", finish.transform, "label_records", finish.Records);
        AddButton("Back", finish.transform, "label_back", finish.OnBackButton);

        main.gameObject.SetActive(true); // the scene is saved with the main menu showing
        End();
    }

    // GameMenu: Game (the grid is built by Game.Awake from the two inactive templates), score, level, timer, lives.
    static void BuildGameMenu(Transform screen)
    {
        Game game = Node("Game", screen).AddComponent<Game>();

        GameObject button = Node("ButtonTemplate", screen);
        // The template is deactivated, so it and its children are never active in the hierarchy
        // and Walk leaves them out of Show's output.
        button.SetActive(false);
        AddImage("Image", button.transform, new Color(0, 1, 0, 1));
        // Image is child 0 and Glow is child 1; the glow starts fully transparent.
        AddImage("Glow", button.transform, new Color(1, 1, 1, 0));
        game.button = button.AddComponent<GameButton>();

        GameObject lamp = Node("LampTemplate", screen);
        lamp.SetActive(false);
        AddImage("Image", lamp.transform, new Color(0.2f, 0.2f, 0.2f, 1));
        AddImage("Glow", lamp.transform, new Color(0, 0, 0, 0));
        game.coord = lamp.AddComponent<Coord>();

        game.scoreText1 = AddText("Score", screen, null);
        game.levelText = AddText("Level", screen, null);

        game.timer1 = Node("Timer", screen).AddComponent<Timer>();
        game.timer1.fill = AddImage("Fill", game.timer1.transform, new Color(0, 1, 0, 1));
        // A Filled image makes Describe add "fill N" with the current fillAmount.
        game.timer1.fill.type = Image.Type.Filled;

        GameObject lifes = Node("Lifes", screen);
        game.lifePointer = lifes.GetComponent<RectTransform>();
        game.lifes = new GameObject[3];
        // The three hearts are named Life1 to Life3, one per array slot 0 to 2.
        for (int i = 0; i < 3; i++)
            game.lifes[i] = AddImage("Life" + (i + 1), lifes.transform, Color.red).gameObject;

        // Each music clip lasts 60 s, that is 2,646,000 samples at 44100 Hz.
        game.musicClips = new[] { Clip("music1", 60f), Clip("music2", 60f), Clip("music3", 60f) };
        game.okSound = Clip("ok", 0.5f);
        game.nokSound = Clip("nok", 0.6f);
        game.countDown = Clip("countdown", 0.4f);
        game.levelUp = Clip("levelup", 0.9f);
        game.startSound = Clip("start", 0.8f);
        game.lightOn = Clip("lighton", 0.3f);
        game.lightClick = Clip("lightclick", 0.2f);
        game.buttonOn = Clip("buttonon", 0.3f);
        game.buttonHide = Clip("buttonhide", 0.3f);
    }

    // ---- building blocks ----

    static void Begin()
    {
        // Clearing here as well as in End means each build activates only the roots it made
        // itself.
        roots.Clear();
        // The sprite covers the whole 4x4 texture, with its pivot at the centre.
        white = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        font = new Font("Placeholder");
        uiMaterial = new Material(Shader.Find("UI/Default"));
    }

    // A scene load wakes its objects only once all of them exist with their fields set.
    static void End()
    {
        foreach (GameObject root in roots)
            root.SetActive(true);
        // Emptying the list stops a later build from activating this scene's roots a second time.
        roots.Clear();
    }

    /// <summary>
    /// A parentless object that starts inactive, so every Node made under it stays inactive in the
    /// hierarchy, and nothing wakes, until End.
    /// </summary>
    static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    static GameObject Node(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // Passing false for worldPositionStays keeps the new object's local position, rotation and
        // scale instead of its world ones.
        go.transform.SetParent(parent, false);
        return go;
    }

    static Camera AddCamera()
    {
        Camera camera = Root("Main Camera").AddComponent<Camera>();
        camera.orthographic = true;
        // An orthographic size of 4 is half the view height, so the camera sees 8 world units from
        // top to bottom.
        camera.orthographicSize = 4;
        return camera;
    }

    static void AddCanvas(GameObject go, int order)
    {
        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = order;
        CanvasScaler scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // The reference matches Program's starting 450x800 screen; a size command changes the
        // screen the scaler measures against this reference.
        scaler.referenceResolution = new Vector2(450, 800);
        go.AddComponent<GraphicRaycaster>();
    }

    // A screen starts hidden (Menu shows one at a time); its title carries a localized label.
    static GameObject AddScreen(string name, Transform menu, string titleKey)
    {
        GameObject go = Node(name, menu);
        go.SetActive(false);
        if (titleKey != null)
            AddText("Title", go.transform, titleKey);
        return go;
    }

    /// <summary>
    /// Every image gets the shared blank sprite and UI material; only the colour differs between
    /// them.
    /// </summary>
    static Image AddImage(GameObject go, Color color)
    {
        Image image = go.AddComponent<Image>();
        image.sprite = white;
        image.material = uiMaterial;
        image.color = color;
        return image;
    }

    static Image AddImage(string name, Transform parent, Color color)
    {
        return AddImage(Node(name, parent), color);
    }

    /// <summary>
    /// A non-null key adds a Languages component with that ID; with null the text is left for code
    /// to fill.
    /// </summary>
    static Text AddText(string name, Transform parent, string key)
    {
        Text text = Node(name, parent).AddComponent<Text>();
        text.font = font;
        text.fontSize = 40;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Color.white;
        if (key != null)
            text.gameObject.AddComponent<Languages>().ID = key;
        return text;
    }

    static Button AddButton(string name, Transform parent, string key, UnityAction onClick)
    {
        GameObject go = Node(name, parent);
        Button button = go.AddComponent<Button>();
        // The button's own image is its target graphic, and its label is the child "Text", so a
        // label's path is, for example, "Menu/MainMenu/StartGame/Text".
        button.targetGraphic = AddImage(go, Color.white);
        button.onClick.AddListener(onClick);
        AddText("Text", go.transform, key);
        return button;
    }

    static Toggle AddToggle(string name, Transform parent, string key, UnityAction<bool> onChange)
    {
        GameObject go = Node(name, parent);
        Toggle toggle = go.AddComponent<Toggle>();
        toggle.targetGraphic = AddImage(go, Color.white);
        // isOn is set before the listener is added, so starting the toggle on does not call the
        // handler.
        toggle.isOn = true;
        toggle.onValueChanged.AddListener(onChange);
        AddText("Label", go.transform, key);
        return toggle;
    }

    static AudioClip Clip(string name, float seconds)
    {
        // The sample count is seconds times 44100 at one channel, so Clip("ok", 0.5f) gives 22050
        // samples; false asks for a clip that is not streamed.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    // ---- paths ----

    public static GameObject Find(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        GameObject current = null;
        foreach (string part in path.Split('/'))
        {
            List<GameObject> list = current == null ? Engine.RootObjects() : Children(current);
            current = null;
            int n;
            if (part.StartsWith("#") && int.TryParse(part.Substring(1), out n))
            {
                if (n >= 0 && n < list.Count)
                    current = list[n];
            }
            else
                current = list.Find(go => go.name == part);
            if (current == null)
                return null;
        }
        return current;
    }

    // One line per active object under path (every root without one): its path, then what it shows.
    // Returns null for an unknown path.
    public static List<string> Show(string path)
    {
        List<string> lines = new List<string>();
        // An empty path starts from every root; Walk skips the roots that are inactive.
        if (string.IsNullOrEmpty(path))
            Walk(Engine.RootObjects(), null, lines);
        else
        {
            GameObject go = Find(path);
            if (go == null)
                return null;
            // The named object is always printed, even when inactive. Its children are then
            // walked, but a child of an inactive object is never active in the hierarchy, so such
            // an object prints one line only.
            lines.Add(path + (go.activeInHierarchy ? Describe(go) : " (inactive)"));
            Walk(Children(go), path, lines);
        }
        return lines;
    }

    /// <summary>
    /// Depth first: each active object is printed before its children, and siblings are taken in
    /// child order.
    /// </summary>
    static void Walk(List<GameObject> list, string parentPath, List<string> lines)
    {
        for (int i = 0; i < list.Count; i++)
        {
            GameObject go = list[i];
            if (!go.activeInHierarchy)
                continue;
            // A name an earlier sibling already has is written as #N, so the printed path finds this one.
            string segment = list.FindIndex(o => o.name == go.name) < i ? "#" + i : go.name;
            string path = parentPath == null ? segment : parentPath + "/" + segment;
            lines.Add(path + Describe(go));
            Walk(Children(go), path, lines);
        }
    }

    /// <summary>
    /// Gives all the children in sibling order, whether active or not.
    /// </summary>
    static List<GameObject> Children(GameObject go)
    {
        List<GameObject> list = new List<GameObject>();
        for (int i = 0; i < go.transform.childCount; i++)
            list.Add(go.transform.GetChild(i).gameObject);
        return list;
    }

    /// <summary>
    /// Adds what an object shows, with parts in this order: quoted text, colour, fill, hidden or
    /// disabled flags, toggle state, dropdown value and input text. Colours print with at most two
    /// decimals, so (0, 0.3, 0, 0.5) becomes " [0 0.3 0 0.5]" and a white button prints " [1 1 1
    /// 1]".
    /// </summary>
    static string Describe(GameObject go)
    {
        string s = string.Empty;
        Text text = go.GetComponent<Text>();
        if (text != null)
            s += " \"" + text.text.Replace("\n", "\\n") + "\"" + (text.enabled && text.color.a > 0 ? "" : " (hidden)");
        // Image is checked first, so RawImage is looked at only when the object has no Image.
        Graphic graphic = go.GetComponent<Image>();
        if (graphic == null)
            graphic = go.GetComponent<RawImage>();
        if (graphic != null)
        {
            Color c = graphic.color;
            s += string.Format(CultureInfo.InvariantCulture, " [{0:0.##} {1:0.##} {2:0.##} {3:0.##}]", c.r, c.g, c.b, c.a);
            Image image = graphic as Image;
            if (image != null && image.type == Image.Type.Filled)
                s += string.Format(CultureInfo.InvariantCulture, " fill {0:0.##}", image.fillAmount);
            if (!graphic.enabled)
                s += " (hidden)";
        }
        Selectable selectable = go.GetComponent<Selectable>();
        // Any Selectable, such as a button, toggle, dropdown or input field, is marked when it is
        // not interactable.
        if (selectable != null && !selectable.interactable)
            s += " (disabled)";
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null)
            s += toggle.isOn ? " on" : " off";
        Dropdown dropdown = go.GetComponent<Dropdown>();
        if (dropdown != null)
            s += " value " + dropdown.value;
        InputField input = go.GetComponent<InputField>();
        if (input != null)
            s += " input \"" + input.text + "\"";
        return s;
    }
}
