/*
 * Checks the shared parts one by one: message boxes and their text style, the progress overlay,
 * the on-screen console, the colour mask, AudioManager, CameraAspect, Pointer, and the camera
 * effects with the scrolling fog. Most tests Boot the main scene and act on the singletons it
 * creates; the message box test instead runs scene 0 for 8 s and keeps the Loader's font to
 * compare. Probe records the pointer messages its object receives into a shared list, Press turns
 * one box into a "shown buttons>answers" string, and Lines reads the console rows in child order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests : World
{
    /// <summary>
    /// Pointer reaches these handlers by message name, as no interface is declared; each entry is
    /// the object's name and the event, such as "A:Enter".
    /// </summary>
    public class Probe : MonoBehaviour
    {
        public List<string> log;
        void Note(string what) { log.Add(name + ":" + what); }
        void OnPointerEnter(Pointer.EventData e) { Note("Enter"); }
        void OnPointerExit(Pointer.EventData e) { Note("Exit"); }
        void OnPointerHover(Pointer.EventData e) { Note("Hover"); }
        void OnPointerDown(Pointer.EventData e) { Note("Down"); }
        void OnPointerUp(Pointer.EventData e) { Note("Up"); }
    }

    static string B(int i) { return "_MESSAGE/_CONTENT/_BUTTONS/_B" + i; }

    // The buttons a box shows, then the answers after tapping one of them twice.
    static string Press(int tap, List<string> answers)
    {
        Engine.Step();
        string shown = string.Join(",", new[] { 1, 2, 3 }.Where(i => Active(B(i))).Select(i => Text(B(i) + "/_B_TEXT")));
        Tap(B(tap), 0.1f);
        Tap(B(tap), 0.1f);
        Assert.False(Active("_MESSAGE"));
        string result = shown + ">" + string.Join(",", answers);
        answers.Clear();
        return result;
    }

    [Fact]
    public void MessageBoxesAnswerOnceInTheCurrentLanguage()
    {
        // The font is read at once, while the Loader object still exists.
        Engine.LoadScene(0);
        Font font = Find("Loader").GetComponent<Loader>().font;
        Engine.Run(8f);
        List<string> answers = new List<string>();
        Func<MessageButtons, int, string> box = (b, tap) =>
        {
            MessageScreen.Show("Sure?", b, r => answers.Add(r.ToString()));
            return Press(tap, answers);
        };
        Func<int, string[], string> custom = (tap, texts) =>
        {
            MessageScreen.ShowCustom("Pick", r => answers.Add(r.ToString()), texts);
            return Press(tap, answers);
        };

        // Standard boxes answer with the enum name of the tapped button; custom ones answer
        // Button1 to Button3, show at most three texts (the fourth, "D", is left out) and fall
        // back to one Ok button when given none.
        Assert.Equal("Ok>Ok", box(MessageButtons.Ok, 1));
        Assert.Equal("Sure?", Text("_MESSAGE/_CONTENT/_MSG"));
        Assert.Equal("Yes,No>No", box(MessageButtons.YesNo, 2));
        Assert.Equal("Yes,No,Cancel>Cancel", box(MessageButtons.YesNoCancel, 3));
        Assert.Equal("Retry,Abort,Cancel>Retry", box(MessageButtons.RetryAbortCancel, 1));
        Assert.Equal("A>Button1", custom(1, new[] { "A" }));
        Assert.Equal("A,B>Button2", custom(2, new[] { "A", "B" }));
        Assert.Equal("A,B,C>Button3", custom(3, new[] { "A", "B", "C", "D" }));
        Assert.Equal("Ok>Button1", custom(1, new string[0]));

        Text label = Find(B(1) + "/_B_TEXT").GetComponent<Text>();
        Assert.Same(font, label.font);
        Assert.Equal(32, label.fontSize);
        Assert.NotNull(label.GetComponent<Outline>());
        Assert.Same(font, Find("_MESSAGE/_CONTENT/_MSG").GetComponent<Text>().font);

        // An Outline is not taken for the Shadow.
        Text outlined = new GameObject("Outlined").AddComponent<Text>();
        outlined.gameObject.AddComponent<Outline>().effectDistance = new Vector2(2, 2);
        TextStyle style = TextStyle.From(outlined);
        Assert.Equal(new Vector2(2, 2), style.OutlineSize);
        Assert.Equal(Vector2.zero, style.ShadowSize);
        // SetTo adds a plain Shadow for ShadowSize and leaves the Outline at 2, 2, so exactly one
        // Shadow that isn't an Outline results.
        style.ShadowSize = new Vector2(1, -1);
        style.SetTo(outlined);
        Assert.Equal(new Vector2(2, 2), outlined.GetComponent<Outline>().effectDistance);
        Assert.Equal(new Vector2(1, -1), outlined.GetComponents<Shadow>().Single(s => !(s is Outline)).effectDistance);

        // Labels change with the language, but answers keep their English enum names: the first
        // YesNoCancel button still answers Yes.
        Languages.SetLanguage(SystemLanguage.Hungarian);
        Assert.Equal("Igen,Nem,Mégse>Yes", box(MessageButtons.YesNoCancel, 1));
        Assert.Equal("Újra,Megszakít,Mégse>Abort", box(MessageButtons.RetryAbortCancel, 2));

        // A box opened from an answer stays up.
        MessageScreen.Show("First", MessageButtons.YesNo, r => MessageScreen.Show("Second"));
        // Tapping Yes closes the first box and its answer opens the second, which must stay up;
        // shown with no buttons argument, it has no second button.
        Engine.Step();
        Tap(B(1), 0.1f);
        Assert.True(Active("_MESSAGE"));
        Assert.Equal("Second", Text("_MESSAGE/_CONTENT/_MSG"));
        Assert.False(Active(B(2)));
        NoExceptions();
    }

    [Fact]
    public void ProgressOverlayShowsIndicatorOrBar()
    {
        Boot();
        ProgressScreen.TitleText = "Saving";
        ProgressScreen.MessageText = "Hold on";
        // A negative progress selects the pulsing indicator: over 90 frames its alpha stays within
        // 0.25 to 0.75 and moves by more than 0.2, while the colour stays pure green.
        ProgressScreen.Progress = -1f;
        ProgressScreen.Show();
        Image indicator = Find("_PROGRESS/_INDICATOR").GetComponent<Image>();
        List<float> alphas = new List<float>();
        for (int i = 0; i < 90; i++)
        {
            Engine.Step();
            alphas.Add(indicator.color.a);
            Assert.Equal(new Color(0, 1, 0, indicator.color.a), indicator.color);
        }
        Assert.All(alphas, a => Assert.InRange(a, 0.25f, 0.75f));
        Assert.True(alphas.Max() - alphas.Min() > 0.2f);
        Assert.True(Active("_PROGRESS/_INDICATOR"));
        Assert.False(Active("_PROGRESS/_BAR"));
        Assert.Equal("Saving", Text("_PROGRESS/_TITLE"));
        Assert.Equal("Hold on", Text("_PROGRESS/_MSG"));

        // A progress of 0.4 switches to the bar, whose fill's right anchor is the progress clamped
        // to 1: 0.4 gives 0.4, 1.5 gives 1.
        ProgressScreen.Progress = 0.4f;
        RectTransform fill = Find("_PROGRESS/_BAR/_TRACK/_FILL").GetComponent<RectTransform>();
        Assert.True(Active("_PROGRESS/_BAR"));
        Assert.False(Active("_PROGRESS/_INDICATOR"));
        Assert.Equal(0.4f, fill.anchorMax.x);
        ProgressScreen.Progress = 1.5f;
        Assert.Equal(1f, fill.anchorMax.x);

        // A language change replaces the title and message set above with the Hungarian loading
        // texts.
        Languages.SetLanguage(SystemLanguage.Hungarian);
        Assert.Equal("Betöltés", Text("_PROGRESS/_TITLE"));
        Assert.Equal("Kérlek, várj...", Text("_PROGRESS/_MSG"));
        ProgressScreen.Hide();
        Assert.False(Active("_PROGRESS"));
        NoExceptions();
    }

    static string[] Lines()
    {
        Transform logs = Find("_CONSOLE/_LOGS").transform;
        return Enumerable.Range(0, logs.childCount).Select(i => logs.GetChild(i).Find("_TEXT").GetComponent<Text>().text).ToArray();
    }

    [Fact]
    public void ConsoleKeepsTheNewestLinesAtTheAnchoredEdge()
    {
        Boot();
        try
        {
            Console.hideTime = 0f;
            Engine.Step();
            Console.maxLog = 3;
            Console.hideTime = 2f;
            Console.animateLog = true;
            // With maxLog 3, four lines leave the newest three; LeftBottom lists the oldest first,
            // and LeftTop reverses the rows at once. A non-string 4 is logged as "4".
            for (int i = 1; i <= 3; i++)
                Console.Log("line " + i);
            Console.Log(4);
            Engine.Step();
            Assert.Equal(new[] { "line 2", "line 3", "4" }, Lines());
            Console.LogAligment = ConsoleAligment.LeftTop;
            Assert.Equal(new[] { "4", "line 3", "line 2" }, Lines());
            // Format arguments are filled in, an array shown as "[1,2]".
            Console.Log("{0} of {1}", 5, new[] { 1, 2 });
            Engine.Step();
            Assert.Equal(new[] { "5 of [1,2]", "4", "line 3" }, Lines());

            Engine.Run(1f);
            float alpha = Find("_CONSOLE/_LOGS").transform.GetChild(2).Find("_TEXT").GetComponent<Text>().color.a;
            Assert.InRange(alpha, 0.4f, 0.6f);
            Engine.Run(1.1f);
            Assert.Empty(Lines());
            // maxLog 0 still keeps one row, the newest.
            Console.maxLog = 0;
            Console.Log("only");
            Console.Log("{0}", "last");
            Engine.Step();
            Assert.Equal(new[] { "last" }, Lines());

            // One second of 1/30 s frames reads "30 FPS".
            Console.ShowFPS = true;
            Engine.Run(1f, 1f / 30f);
            Assert.Equal("30 FPS", Text("_CONSOLE/_FPS_LOG/_FPS_TEXT"));
            NoExceptions();
        }
        finally
        {
            // Console settings are static and outlive the test, so they are put back even when an
            // assertion fails.
            Console.maxLog = 5;
            Console.hideTime = 10f;
            Console.animateLog = false;
            Console.LogAligment = ConsoleAligment.LeftBottom;
            Console.ShowFPS = false;
        }
    }

    [Fact]
    public void ColorMaskFlashesAndFades()
    {
        Boot();
        Image mask = Find("_COLOR_MASK/_MASKk").GetComponent<Image>();
        int ended = 0;
        ColorMask.Set(Color.red);
        Assert.True(mask.enabled);
        Assert.Equal(Color.red, mask.color);

        // A quarter second into the 0.5 s fade-out the mask is still on with alpha between 0.6 and
        // 0.9; once done it is disabled, red at alpha 0, and the callback has run once.
        ColorMask.Set(false, 0.5f, () => ended++);
        Engine.Run(0.25f);
        Assert.True(mask.enabled);
        Assert.InRange(mask.color.a, 0.6f, 0.9f);
        Assert.Equal(1f, mask.color.r);
        Assert.Equal(0, ended);
        Engine.Run(0.3f);
        Assert.False(mask.enabled);
        Assert.Equal(new Color(1, 0, 0, 0), mask.color);
        Assert.Equal(1, ended);

        // Fading in, with no callback, ends enabled and solid black, so the count stays 1.
        ColorMask.Set(true, 0.5f);
        Engine.Run(0.25f);
        Assert.InRange(mask.color.a, 0.1f, 0.4f);
        Engine.Run(0.3f);
        Assert.True(mask.enabled);
        Assert.Equal(Color.black, mask.color);
        Assert.Equal(1, ended);
        NoExceptions();
    }

    static AudioClip Clip(float seconds)
    {
        // Mono at 44100 Hz with seconds × 44100 samples, so Clip(0.5f) has 22050 samples and lasts
        // 0.5 s.
        return AudioClip.Create("clip", (int)(seconds * 44100), 1, 44100, false);
    }

    [Fact]
    public void SoundsPlayOnGroupsAndFinishedOnesGo()
    {
        // Every clip reports the same fixed length here, whatever it holds, whereas Unity's
        // VideoClip.length gives the duration of that clip's own video.
        Boot();
        AudioManager audio = AudioManager.instance;
        Func<AudioManager.Sound, bool> tracked = s => audio.currentSounds.Any(c => ReferenceEquals(c, s));
        UnityEngine.Audio.AudioMixerGroup music = audio.GetGroup("Music");
        // At 1.5 s the 1 s sound on the Music group still plays and is tracked, so it loops; the
        // 0.5 s shot with defaults goes to FX and, once finished, is dropped and its AudioSource
        // destroyed, which is why it tests false.
        AudioManager.Sound loop = AudioManager.Play(Clip(1f), null, 1f, 1f, music, true, true);
        AudioManager.Sound shot = AudioManager.Play(Clip(0.5f));
        Assert.Same(music, loop.audioSource.outputAudioMixerGroup);
        Assert.Equal("FX", shot.audioSource.outputAudioMixerGroup.name);
        Assert.True(loop.IsPlaying && shot.IsPlaying);
        Engine.Run(1.5f);
        Assert.True(loop.IsPlaying && tracked(loop));
        Assert.False(tracked(shot));
        Assert.False(shot.audioSource);

        loop.Pause();
        Engine.Run(0.5f);
        Assert.True(loop.IsPaused && !loop.IsPlaying && tracked(loop));
        loop.Play();
        Assert.True(loop.IsPlaying && !loop.IsPaused);

        // MixDown fades to volume 0 over 0.5 s without stopping; MixUp fades back to 0.8.
        loop.MixDown(audio, 0.5f);
        Engine.Run(0.6f);
        Assert.Equal(0f, loop.audioSource.volume);
        Assert.True(loop.IsPlaying);
        loop.MixUp(audio, 0.8f, 0.5f);
        Engine.Run(0.6f);
        Assert.Equal(0.8f, loop.audioSource.volume);

        // KillAllSounds mutes at once; the sound leaves currentSounds on the next frame.
        AudioManager.KillAllSounds();
        Assert.True(loop.audioSource.mute);
        Engine.Step();
        Assert.False(tracked(loop));

        // 0 maps to the -80 dB floor and 1 to 0 dB, and back; 0.5 survives a round trip to 4
        // places.
        Assert.Equal(-80f, AudioManager.FloatToDecibel(0f));
        Assert.Equal(0f, AudioManager.FloatToDecibel(1f));
        Assert.Equal(0f, AudioManager.DecibelToFloat(-80f));
        Assert.Equal(1f, AudioManager.DecibelToFloat(0f));
        Assert.Equal(0.5f, AudioManager.DecibelToFloat(AudioManager.FloatToDecibel(0.5f)), 4);
        NoExceptions();
    }

    [Fact]
    public void CameraAspectAppliesTheNearestRatio()
    {
        Boot();
        CameraAspect aspect = Find("Main Camera").GetComponent<CameraAspect>();
        Camera cam = aspect.targetCameras[0];
        List<string> resized = new List<string>();
        aspect.onResize.AddListener((w, h) => resized.Add(w + "x" + h));
        // SetResolution alone fires no onResize; the next Step fires it once. The result gives the
        // camera rect and aspect.
        Func<int, int, string> resize = (w, h) =>
        {
            UnityEngine.Screen.SetResolution(w, h, false);
            Assert.Empty(resized);
            Engine.Step();
            Assert.Equal(new[] { w + "x" + h }, resized);
            resized.Clear();
            Rect r = cam.rect;
            return FormattableString.Invariant($"{r.x:0.###} {r.y:0.###} {r.width:0.###} {r.height:0.###} {cam.aspect:0.####}");
        };

        // 600/800 = 0.75 fits exactly; at 800/800 = 1 the 0.75 ratio gets width 0.75/1 = 0.75
        // centred at x 0.125.
        Assert.Equal("0 0 1 1 0.75", resize(600, 800));
        Assert.Equal("0.125 0 0.75 1 0.75", resize(800, 800));
        // 400/800 = 0.5 takes the nearest ratio, 0.5625, with height 0.5/0.5625 = 0.889 centred at
        // y 0.056.
        Assert.Equal("0 0.056 1 0.889 0.5625", resize(400, 800));
        Assert.Equal("0 0 1 1 0.625", resize(500, 800));
        // Next, 475/800 = 0.59375 lies 0.03125 from both 0.5625 and 0.625, so 0.5625 stays and
        // needs width 0.5625/0.59375 = 0.947 at x 0.026.
        Assert.Equal("0 0 1 1 0.5625", resize(450, 800));
        // Halfway between 9:16 and 10:16 the current ratio stays.
        Assert.Equal("0.026 0 0.947 1 0.5625", resize(475, 800));
        NoExceptions();
    }

    /// <summary>
    /// A flat target gets a 2D box collider and the other a 3D one, so the pointer test hits both
    /// kinds.
    /// </summary>
    static Probe Target(string name, float x, List<string> log, bool flat)
    {
        GameObject go = new GameObject(name);
        go.transform.position = new Vector3(x, 0, 0);
        if (flat) go.AddComponent<BoxCollider2D>();
        else go.AddComponent<BoxCollider>();
        Probe probe = go.AddComponent<Probe>();
        probe.log = log;
        return probe;
    }

    [Fact]
    public void PointerSendsEnterHoverDownUpExitInOrder()
    {
        List<string> log = new List<string>();
        Camera cam = new GameObject("Camera").AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
        Pointer pointer = cam.gameObject.AddComponent<Pointer>();
        pointer.ignoredCameras = new List<Camera>();
        Vector3 a = cam.WorldToScreenPoint(Target("A", -1.5f, log, false).transform.position);
        Vector3 b = cam.WorldToScreenPoint(Target("B", 1.5f, log, true).transform.position);
        // One listener on all five events logs L for mouse or T for touch, the event name after
        // "OnPointer" (Substring(9)) and the target or "-"; hover with no target is left out.
        foreach (Pointer.PointerEvent evt in new[] { pointer.onEnterEvents, pointer.onExitEvents, pointer.onHoverEvents, pointer.onDownEvents, pointer.onUpEvents })
            evt.AddListener(e =>
            {
                if (e.target || e.eventType != Pointer.EventType.OnPointerHover)
                    log.Add((e.isTouch ? "T" : "L") + e.eventType.ToString().Substring(9) + ":" + (e.target ? e.target.name : "-"));
            });
        Engine.Step();

        Action<Vector3, bool> mouse = (p, down) =>
        {
            Input.SetMouse(p, down);
            Engine.Step();
        };
        // Each mouse call sets the pointer and runs one frame. A gets Enter, Hover, Down and Up,
        // each probe message just before its listener entry; the log opens with an Exit that has
        // no target.
        mouse(a, false);
        mouse(a, false);
        mouse(a, true);
        Assert.Equal("A", Pointer.GetEvents(0, Pointer.EventType.OnPointerDown).Single().target.name);
        mouse(a, false);
        Assert.Equal(new[] { "LExit:-", "A:Enter", "LEnter:A", "A:Hover", "LHover:A", "A:Down", "LDown:A", "A:Hover", "LHover:A",
            "A:Up", "LUp:A", "A:Hover", "LHover:A" }, log);
        log.Clear();
        // Moving to B gives A's Exit before B's Enter; moving onto neither gives B's Exit and an
        // Enter with no target.
        mouse(b, false);
        mouse(new Vector3(1, 1, 0), false);
        Assert.Equal(new[] { "A:Exit", "LExit:A", "B:Enter", "LEnter:B", "B:Exit", "LExit:B", "LEnter:-" }, log);
        log.Clear();

        Action<Vector2, TouchPhase> touch = (p, phase) =>
        {
            Input.SetTouches(new Touch { fingerId = 0, position = p, phase = phase });
            Engine.Step();
        };
        // A touch beginning on B sends Down before Enter, only one Hover is logged across the
        // Stationary and Moved frames, and Ended sends Up then Exit.
        touch(b, TouchPhase.Began);
        touch(b, TouchPhase.Stationary);
        touch(b, TouchPhase.Moved);
        touch(b, TouchPhase.Ended);
        Assert.Equal(new[] { "B:Down", "TDown:B", "B:Enter", "TEnter:B", "B:Hover", "THover:B", "B:Up", "TUp:B", "B:Exit", "TExit:B" }, log);
        NoExceptions();
    }

    [Fact]
    public void EffectsRunEachFrameAndTheFogScrolls()
    {
        Boot();
        GameObject cam = Find("Main Camera");
        Adjument adjust = cam.GetComponent<Adjument>();
        BlurEffect blur = cam.GetComponent<BlurEffect>();
        Material blurMaterial = (Material)typeof(BlurEffect).GetField("material", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(blur);
        Material fog = Find("Fog").GetComponent<MeshRenderer>().material;
        adjust.brightness = 1.5f;
        adjust.saturation = 0.2f;
        adjust.invert = true;
        blur.radius = 2f;
        blur.iteration = 4;
        blur.offset = 0.5f;
        float x = fog.mainTextureOffset.x;
        // Values set on the effects reach their materials on the next Step: invert true as 1, and
        // radius 2 with 4 iterations as _Step 0.02.
        Engine.Step();
        Assert.Equal(1.5f, adjust.material.GetFloat("_brightness"));
        Assert.Equal(0.2f, adjust.material.GetFloat("_saturation"));
        Assert.Equal(1f, adjust.material.GetFloat("_invert"));
        Assert.Equal(0.02f, blurMaterial.GetFloat("_Step"), 5);
        Assert.Equal(0.5f, blurMaterial.GetFloat("_Offset"));
        // One Step lowers the fog's x offset by 1/1200, and over 25 s it stays within 0 to 1, so
        // it wraps rather than growing.
        Assert.Equal(1f / 1200f, x - fog.mainTextureOffset.x, 5);

        for (int i = 0; i < 25; i++)
        {
            Engine.Run(1f);
            Assert.InRange(fog.mainTextureOffset.x, 0f, 1f);
        }

        // With no shader the effects turn themselves off.
        GameObject bare = new GameObject("Bare");
        Assert.False(bare.AddComponent<Adjument>().enabled);
        Assert.False(bare.AddComponent<BlurEffect>().enabled);
        NoExceptions();
    }
}
