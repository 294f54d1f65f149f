/*
 * Covers the options screen, name entry, credits, language switching and the ad flow. The option
 * and language tests drive the main scene and read results from PlayerPrefs, the audio mixer and
 * the labels. The ad tests reach AdsManager's private static fields by reflection: NewAdList
 * resets its list before a show, ShowAd seeds UnityEngine.Random so Show's roll picks the house ad
 * or not, and AdServer serves a copy of the test ad files with a chosen ads.txt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : World
{
    const string O = "Menu/Options/", Ads = "_ADS/_ADS_CANVAS", Box = "_MESSAGE/_CONTENT/_BUTTONS/";
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    static float Mixer(string name)
    {
        float db;
        AudioManager.instance.mixer.GetFloat(name, out db);
        return db;
    }

    /// <summary>
    /// Writes the static field only when value is not null, then returns its current value; a null
    /// can't be written here, which is why NewAdList clears fullGameList with its own GetField
    /// call.
    /// </summary>
    static object AdsField(string name, object value = null)
    {
        FieldInfo f = typeof(AdsManager).GetField(name, Any);
        if (value != null)
            f.SetValue(null, value);
        return f.GetValue(null);
    }

    // A fresh ad list on the next show; "order" is the draw order over the list's entries.
    static void NewAdList(params int[] order)
    {
        typeof(AdsManager).GetField("fullGameList", Any).SetValue(null, null);
        AdsField("gameList", new List<int>(order));
        AdsField("isDownloadRun", false);
    }

    // Seeds Random so that AdsManager.Show's 1-in-5 roll gives house ad (0) or not.
    static void ShowAd(bool house, Action callBack)
    {
        // Tries seeds 1, 2, 3 and on until the first Range(0, 5) after seeding gives the wanted
        // case, then seeds again with that number so the sequence restarts and Show's roll draws
        // the same value.
        int seed = 0;
        do
            UnityEngine.Random.InitState(++seed);
        while ((UnityEngine.Random.Range(0, 5) == 0) != house);
        UnityEngine.Random.InitState(seed);
        AdsManager.Show(callBack);
    }

    /// <summary>
    /// Copies every file of the test's ads folder into a new temporary directory, overwrites
    /// ads.txt there with the given list and serves that directory.
    /// </summary>
    void AdServer(string list)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ads")))
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        File.WriteAllText(Path.Combine(dir, "ads.txt"), list);
        ServerUp(dir);
    }

    [Fact]
    public void OptionsSwitchesAndLanguage()
    {
        // Each option starts on, so one tap stores 0 (read with default 1, so an unwritten key
        // fails); off FX and Music sit at -80 dB, and a second FX tap brings FX back to 0 dB.
        Boot();
        Tap("Menu/MainMenu/Options");
        Tap(O + "FX", 0.1f);
        Tap(O + "Music", 0.1f);
        Tap(O + "Tutorial", 0.1f);
        Assert.Equal(new[] { 0, 0, 0 }, new[] { "FX", "Music", "Tutorial" }.Select(k => PlayerPrefs.GetInt(k, 1)));
        Assert.Equal(-80f, Mixer("FX"));
        Assert.Equal(-80f, Mixer("Music"));
        Assert.False(Game.Tutorial);
        Tap(O + "FX", 0.1f);
        Assert.Equal(1, PlayerPrefs.GetInt("FX", 0));
        Assert.Equal(0f, Mixer("FX"));

        // Setting the dropdown's value, with no tap, is enough to store Hungarian and relabel the
        // options, the main menu and the exit box.
        Find(O + "Language").GetComponent<Dropdown>().value = 1;
        Assert.Equal((int)SystemLanguage.Hungarian, PlayerPrefs.GetInt("Language", 0));
        Assert.Equal("Beállítások", Text(O + "Title"));
        Assert.Equal("Hangeffektek", Text(O + "FX/Label"));
        Tap(O + "Back");
        Assert.Equal("Kilépés", Text("Menu/MainMenu/Exit/Text"));
        Tap("Menu/MainMenu/Exit");
        Assert.Equal("Igen", Text(Box + "_B1/_B_TEXT"));
        Assert.Equal("Nem", Text(Box + "_B2/_B_TEXT"));
        Tap(Box + "_B2");
        Assert.False(Engine.QuitRequested);
        Tap("Menu/MainMenu/Options");
        Assert.Equal(1, Find(O + "Language").GetComponent<Dropdown>().value);
        Assert.False(Find(O + "Tutorial").GetComponent<Toggle>().isOn);
        Tap(O + "NickName");
        Assert.Equal("EnterName", Screen());
        NoExceptions();
    }

    [Fact]
    public void EnterNameKeepsLettersAndDigits()
    {
        Boot();
        Tap("Menu/MainMenu/Options");
        Tap(O + "NickName");
        InputField input = Find("Menu/EnterName/Input").GetComponent<InputField>();
        Button ok = Find("Menu/EnterName/Ok").GetComponent<Button>();
        Assert.False(ok.interactable);
        // Only letters and digits are kept, accented ones included: "a-b !" becomes "ab" with OK
        // still off, while "Ann é_99" loses its space and underscore and becomes "Anné99", which
        // turns OK on.
        input.text = "a-b !";
        Assert.Equal("ab", input.text);
        Assert.False(ok.interactable);
        input.text = "Ann é_99";
        Assert.Equal("Anné99", input.text);
        Assert.True(ok.interactable);
        Tap("Menu/EnterName/Ok");
        Assert.Equal("Anné99", PlayerPrefs.GetString("Nickname", ""));
        Assert.Equal("Options", Screen());
        NoExceptions();
    }

    [Fact]
    public void CreditsBackToTheMainMenu()
    {
        Boot();
        Tap("Menu/MainMenu/Credits");
        Assert.Equal("Credits", Screen());
        Tap("Menu/Credits/Back");
        Assert.Equal("MainMenu", Screen());
        NoExceptions();
    }

    [Fact]
    public void LabelsFollowTheLanguage()
    {
        Boot();
        Assert.Equal("Grid reaction", Text("Menu/MainMenu/Title"));
        // With one labelled object destroyed, switching language must still relabel the rest
        // without an exception.
        UnityEngine.Object.Destroy(Find("Menu/MainMenu/Exit"));
        Engine.Step();
        Languages.SetLanguage(SystemLanguage.Hungarian);
        Assert.Equal("Rácsreakció", Text("Menu/MainMenu/Title"));
        Assert.Equal("Reklámok kikapcsolása", Text("Menu/MainMenu/BuyNoAds/Text"));
        Assert.Equal((int)SystemLanguage.Hungarian, PlayerPrefs.GetInt("Language", 0));
        Tap("Menu/MainMenu/Credits");
        Assert.Equal("Köszönjük, hogy játszol!", Text("Menu/Credits/Text"));
        Languages.SetLanguage(SystemLanguage.English);
        Assert.Equal("Thanks for playing!", Text("Menu/Credits/Text"));
        NoExceptions();
    }

    [Fact]
    public void LanguageFallbackAndRandomTexts()
    {
        Languages.SetLanguage(SystemLanguage.Hungarian);
        Assert.Equal("Pont", Languages.Get("text_score"));
        Languages.SetLanguage(SystemLanguage.Unknown);
        Assert.Equal("EN", Languages.CurrentLanguage);
        Assert.Equal("Score", Languages.Get("text_score"));
        // Forty picks from the msg_good_ group give just these three English texts, sorted
        // ordinally for the comparison.
        HashSet<string> picked = new HashSet<string>();
        for (int i = 0; i < 40; i++)
            picked.Add(Languages.GetRandom("msg_good_"));
        Assert.Equal(new[] { "A bit faster now!", "Well done!", "You're on fire!" }, picked.OrderBy(s => s, StringComparer.Ordinal));
    }

    [Fact]
    public void AdServiceAndHouseAdWithVideo()
    {
        // With a one-entry list, a draw other than 0 gives the service ad: its callback runs
        // within 0.1 s and the house ad canvas never shows.
        ServerUp();
        NewAdList(1);
        int service = 0, house = 0;
        ShowAd(false, () => service++);
        Engine.Run(0.1f);
        Assert.Equal(1, service);
        Assert.False(Active(Ads));

        // The house ad's skip button shows at once but becomes usable only between 1 and 6 s in,
        // and the close button appears only after skipping.
        ShowAd(true, () => house++);
        Engine.Run(1);
        Assert.True(Active(Ads + "/_SKIP_BUTTON"));
        Assert.False(Find(Ads + "/_SKIP_BUTTON").GetComponent<Button>().interactable);
        Assert.False(Active(Ads + "/_CLOSE_BUTTON"));
        Engine.Run(5);
        Assert.True(Find(Ads + "/_SKIP_BUTTON").GetComponent<Button>().interactable);
        // The game's sounds are paused; the ad's video still has its sound.
        Assert.True(AudioListener.pause);
        Assert.True(((AudioSource)AdsField("videoAudio")).time > 3f);
        Tap(Ads + "/_SKIP_BUTTON", 0.1f);
        Assert.True(Active(Ads + "/_CLOSE_BUTTON"));
        Assert.NotNull(Find(Ads + "/_ADS_VIDEO").GetComponent<RawImage>().texture);
        // Tapping the video prints the advertised game's store link; Console.Out is captured for
        // that tap and put back in finally, so a failing tap leaves later output alone.
        TextWriter stdout = System.Console.Out;
        StringWriter printed = new StringWriter();
        System.Console.SetOut(printed);
        try
        {
            Tap(Ads + "/_ADS_VIDEO", 0.1f);
        }
        finally
        {
            System.Console.SetOut(stdout);
        }
        Assert.Equal("https://play.google.com/store/apps/details?id=com.example.racer", printed.ToString().Trim());
        // The house ad's callback runs only on close, once, and the service callback is not run
        // again.
        Assert.Equal(0, house);
        Tap(Ads + "/_CLOSE_BUTTON", 0.1f);
        Assert.False(Active(Ads));
        Assert.Equal(1, house);
        Assert.Equal(1, service);
        NoExceptions();
    }

    [Fact]
    public void HouseAdListFilteringAndClose()
    {
        NewAdList();
        int closed = 0;
        ShowAd(true, () => closed++);
        Engine.Run(2);
        Assert.Equal(1, closed);
        Assert.False(Active(Ads));

        // Of the five lines only the last survives: the game's own store id, a line with no '|',
        // an empty id and a four-part line are dropped, and a CRLF break doesn't stop the next
        // line from being read.
        AdServer(AdsField("gameStoreID") + " | puzzle.png\nnonsense\n | chess.png\ncom.example.x | a | b | c\r\ncom.example.chess | chess.png\n");
        NewAdList();
        ShowAd(true, () => closed++);
        Engine.Run(1);
        IList list = (IList)AdsField("fullGameList");
        Assert.Equal(new[] { "com.example.chess" }, list.Cast<object>().Select(a => (string)a.GetType().GetField("id").GetValue(a)));
        // An ad without a video shows only the close button; the listener stays paused until
        // closing, which also runs the callback.
        Assert.True(Active(Ads + "/_CLOSE_BUTTON"));
        Assert.False(Active(Ads + "/_SKIP_BUTTON"));
        Assert.True(AudioListener.pause);
        Tap(Ads + "/_CLOSE_BUTTON", 0.1f);
        Assert.False(Active(Ads));
        Assert.False(AudioListener.pause);
        Assert.Equal(2, closed);
        NoExceptions();
    }
}
