// Start-up, main menu, tutorial, playing and game over, driven through the example's scenes.
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays the game end to end through World's helpers (Boot, Tap, Find, Text, Active, Screen,
/// NoExceptions) and Engine, which advances simulated frames. Until is the common wait: it steps
/// frame by frame until a condition holds, so tests name the screen or flag they expect next rather
/// than a fixed delay. The path helpers mirror the grid, where row #0 and column #0 hold the lamps
/// and cells start at #1. Answer reads Game.currendID and taps the right or a wrong target in
/// whichever input mode the round is in. Settings go into PlayerPrefs before Boot or LoadScene, so
/// start-up sees them.
/// </summary>
public class GameTests : World
{
    const string G = "Menu/GameMenu/", Msg = "_MESSAGE/_CONTENT/", Tut = "Tutorial/Message";
    const string Close = "_ADS/_ADS_CANVAS/_CLOSE_BUTTON";
    static Game Gm { get { return Game.instance; } }
    static bool Open { get { return Game.canClick || Game.canLightClick; } }

    /// <summary>
    /// Each pass counts as one 1/60 s frame, so the default max of 20 allows 1200 steps; the
    /// condition is tested before each step, so one that already holds returns at once, and one
    /// still false at max fails with "timed out".
    /// </summary>
    static void Until(Func<bool> done, float max = 20f)
    {
        for (float t = 0; !done(); t += 1f / 60f)
        {
            Assert.True(t < max, "timed out");
            Engine.Step();
        }
    }

    /// <summary>
    /// Cell(3, 2) gives "Menu/GameMenu/Game/#3/#4", LampX(3) ".../Game/#0/#4" and LampY(3)
    /// ".../Game/#4/#0".
    /// </summary>
    static string Cell(float x, float y) { return G + "Game/#" + (y + 1) + "/#" + (x + 1); }
    static string LampX(float i) { return G + "Game/#0/#" + (i + 1); }
    static string LampY(float i) { return G + "Game/#" + (i + 1) + "/#0"; }
    static string Button(int i) { return Msg + "_BUTTONS/_B" + i + "/_B_TEXT"; }
    static Color Col(string path) { return Find(path).GetComponent<Image>().color; }

    static void Prefs(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Tutorial 0 stores the tutorial as off, so the run goes straight to the first round.
    /// </summary>
    void Play(int tutorial = 0)
    {
        Prefs("Tutorial", tutorial);
        Boot();
        Tap("Menu/MainMenu/StartGame", 0);
    }

    // Answers the next round: its cell, or its X then its Y lamp; a wrong answer is one column off.
    static void Answer(bool right)
    {
        Until(() => Open);
        Vector2 id = Gm.currendID;
        // A wrong answer keeps the row and shifts the column by one, wrapping at five: column 4
        // becomes 0.
        float x = right ? id.x : (id.x + 1) % 5;
        if (Game.canClick)
            Tap(Cell(x, id.y), 0);
        else
        {
            Tap(LampX(x), 0);
            Tap(LampY(id.y), 0);
        }
    }

    /// <summary>
    /// Three wrong answers spend the three lives, after which the Level label shows the game over
    /// text; alsoUntil then waits for what follows, and may itself assert.
    /// </summary>
    static void Lose(Func<bool> alsoUntil)
    {
        for (int i = 0; i < 3; i++)
            Answer(false);
        Assert.Equal(Languages.Get("text_game_over"), Text(G + "Level"));
        Until(alsoUntil);
    }

    [Fact]
    public void StartUpAppliesSavedSettings()
    {
        Prefs("Language", (int)SystemLanguage.Hungarian);
        Prefs("FX", 0);
        Prefs("Music", 0);
        Prefs("Tutorial", 0);
        // All four prefs are stored before scene 0 loads. With SceneLoadSeconds at 7, the check at
        // 5.5 s expects the overlay still up with progress between 0.6 and 0.8, and the Menu scene
        // must arrive within 3 more seconds.
        Engine.SceneLoadSeconds = 7f;
        Engine.LoadScene(0);
        Engine.Run(5.5f);
        Assert.True(ProgressScreen.IsShowing);
        Assert.InRange(ProgressScreen.Progress, 0.6f, 0.8f);
        Until(() => Scenes.Find("Menu") != null, 3f);
        Assert.False(ProgressScreen.IsShowing);
        Assert.True(Scenes.Find("Loader") == null);
        Engine.Run(1f);
        Assert.Equal("MainMenu", Screen());
        Assert.False(Active("_PROGRESS"));
        Assert.Equal(1f, ProgressScreen.Progress);
        Assert.Equal("Betöltés", ProgressScreen.TitleText);
        Assert.Equal("Játék indítása", Text("Menu/MainMenu/StartGame/Text"));
        float fx, music;
        Assert.True(AudioManager.instance.mixer.GetFloat("FX", out fx));
        Assert.True(AudioManager.instance.mixer.GetFloat("Music", out music));
        Assert.Equal(-80f, fx);
        Assert.Equal(-80f, music);
        Assert.False(Game.Tutorial);
        NoExceptions();
    }

    [Fact]
    public void LoaderPhasesAdvanceByFrame()
    {
        // Each pair of Run calls brackets one moment: the one-shot sound starts between 1.45 and
        // 1.55 s, inter.frame reaches 2 between 2.95 and 3.05 s and 3 between 3.95 and 4.05 s, and
        // isFinish turns true between 4.95 and 5.05 s.
        Engine.LoadScene(0);
        Loader loader = Find("Loader").GetComponent<Loader>();
        Engine.Run(1.45f);
        Assert.True(Scenes.Find("One shot audio") == null);
        Engine.Run(0.1f);
        Assert.True(Scenes.Find("One shot audio") != null);
        Assert.Equal(1, loader.inter.frame);
        Engine.Run(1.4f);
        Assert.Equal(1, loader.inter.frame);
        Engine.Run(0.1f);
        Assert.Equal(2, loader.inter.frame);
        Engine.Run(0.9f);
        Assert.Equal(2, loader.inter.frame);
        Engine.Run(0.1f);
        Assert.Equal(3, loader.inter.frame);
        Assert.Equal(0f, loader.glowLogo.color.a);
        Engine.Run(0.9f);
        Assert.False(loader.isFinish);
        Engine.Run(0.1f);
        Assert.True(loader.isFinish);
        Assert.Equal(Color.black, Col("_COLOR_MASK/_MASKk"));
        NoExceptions();
    }

    [Fact]
    public void MainMenuExitAndRemoveAds()
    {
        Boot();
        // Without the noads purchase the button stays after a tap; once owned, it is gone when the
        // main menu is shown again after Credits.
        Tap("Menu/MainMenu/BuyNoAds");
        Assert.True(Active("Menu/MainMenu/BuyNoAds"));
        Purchaser.SetOwnedForTest("noads", true);
        Tap("Menu/MainMenu/Credits");
        Assert.Equal("Credits", Screen());
        Tap("Menu/Credits/Back");
        Assert.Equal("MainMenu", Screen());
        Assert.False(Active("Menu/MainMenu/BuyNoAds"));

        // No (_B2) closes the box without quitting; only Yes (_B1) sets QuitRequested.
        Tap("Menu/MainMenu/Exit", 0.1f);
        Assert.Equal(Languages.Get("msg_sure_exit"), Text(Msg + "_MSG"));
        Assert.Equal("Yes", Text(Button(1)));
        Assert.Equal("No", Text(Button(2)));
        Tap(Msg + "_BUTTONS/_B2", 0.1f);
        Assert.False(Active("_MESSAGE"));
        Assert.False(Engine.QuitRequested);
        Tap("Menu/MainMenu/Exit", 0.1f);
        Tap(Msg + "_BUTTONS/_B1", 0.1f);
        Assert.True(Engine.QuitRequested);
        NoExceptions();
    }

    [Fact]
    public void TutorialThenGameStarts()
    {
        // Each step's text must appear before its target is tapped: cell (3, 2), then Y lamp 3,
        // then X lamp 3; the timer and lives hints need no tap.
        Play(1);
        string[] steps = { "tut_tap1", "tut_tap2", "tut_tap3" };
        string[] taps = { Cell(3, 2), LampY(3), LampX(3) };
        for (int i = 0; i < 3; i++)
        {
            Until(() => Active(Tut) && Text(Tut + "/Text") == Languages.Get(steps[i]));
            Tap(taps[i], 0);
        }
        Until(() => Active(Tut) && Text(Tut + "/Text") == Languages.Get("tut_time"));
        Assert.True(Active(G + "Timer"));
        Until(() => Active(Tut) && Text(Tut + "/Text") == Languages.Get("tut_life"));
        Assert.True(Game.Tutorial);
        // The Tutorial pref is read with default 1, so only a stored 0 passes.
        Until(() => Text(G + "Level") == "3", 15f);
        Assert.False(Game.Tutorial);
        Assert.Equal(0, PlayerPrefs.GetInt("Tutorial", 1));
        Until(() => Open, 6f);
        Assert.True(Game.canClick);
        NoExceptions();
    }

    [Fact]
    public void RoundsScoreLivesAndGameOver()
    {
        Play();
        Until(() => Open);
        Assert.True(Game.canClick);
        Answer(true);
        Assert.Equal("Score: 1", Text(G + "Score"));
        Answer(false);
        Assert.Equal(1, Gm.Errors);
        Assert.False(Active(G + "Lifes/Life3"));
        Assert.True(Active(G + "Lifes/Life2"));
        // Letting 3.05 s pass with no answer counts as a second error, like a wrong answer.
        Until(() => Open);
        Engine.Run(3.05f);
        Assert.Equal(2, Gm.Errors);
        Assert.False(Active(G + "Lifes/Life2"));
        // Four more right answers bring the score to 5, which starts level 2, whose rounds take
        // lamp taps.
        for (int i = 0; i < 4; i++)
            Answer(true);
        Assert.StartsWith("Level 2", Text(G + "Level"));
        Until(() => Open);
        Assert.True(Game.canLightClick);
        Answer(true);
        Assert.Equal("Score: 6", Text(G + "Score"));
        Answer(false);
        Assert.False(Active(G + "Lifes/Life1"));
        Assert.Equal(Languages.Get("text_game_over"), Text(G + "Level"));
        Until(() => Screen() == "FinishMenu", 10f);
        Assert.False(Active("_MESSAGE"));
        NoExceptions();
    }

    [Fact]
    public void LevelsEveryFivePoints()
    {
        // One level per five points: score 5 gives level 2, 15 gives 4 and 30 gives 7.
        Play();
        for (int i = 0; i < 5; i++)
            Answer(true);
        Until(() => Open);
        Assert.Equal(2, Game.Level);
        Assert.True(Game.canLightClick);
        // The expected wait is 3 × 0.95 × 1.5 = 4.275 s, compared to 4 decimal places.
        Assert.Equal(3f * 0.95f * 1.5f, Gm.currentWait.duration, 4);
        Assert.Equal("music2", Gm.gameMusic.audioSource.clip.name);
        Assert.False(Gm.Hidden);
        for (int i = 0; i < 10; i++)
            Answer(true);
        Until(() => Open);
        Assert.Equal(4, Game.Level);
        Assert.True(Gm.Hidden && Game.canClick);
        Assert.Equal(0f, Col(Cell(Gm.currendID.x, Gm.currendID.y) + "/Image").a);
        for (int i = 0; i < 15; i++)
            Answer(true);
        Until(() => Open);
        Assert.Equal(7, Game.Level);
        Assert.True(Gm.Rotate && !Gm.Hidden);
        Engine.Run(0.5f);
        Assert.True(Gm.transform.rotation != Quaternion.identity && Gm.transform.localScale.x < 1f);
        NoExceptions();
    }

    [Fact]
    public void GameOverOffersRemoveAdsOrAd()
    {
        ServerUp();
        Play();
        // Remove ads (_B1) closes the box and it is asked again; the ad (_B2) leads to the finish
        // menu, with the loop tapping the ad's close button whenever it shows, for up to 40 s.
        Lose(() => Active("_MESSAGE"));
        Assert.Equal(Languages.Get("text_ask_noads"), Text(Msg + "_MSG"));
        Assert.Equal(Languages.Get("text_remove_ads"), Text(Button(1)));
        Assert.Equal(Languages.Get("text_show_ads"), Text(Button(2)));
        Tap(Msg + "_BUTTONS/_B1", 0);
        Assert.False(Active("_MESSAGE"));
        Until(() => Active("_MESSAGE"));
        Assert.Equal(Languages.Get("text_ask_noads"), Text(Msg + "_MSG"));
        Tap(Msg + "_BUTTONS/_B2", 0);
        Until(() =>
        {
            if (Active(Close))
                Engine.Tap(Find(Close));
            return Screen() == "FinishMenu";
        }, 40f);
        Assert.Equal("Game over\nScore: 0", Text("Menu/FinishMenu/Title"));

        // With noads owned, the check inside the wait fails if the message box appears on any
        // frame before the finish menu.
        Purchaser.SetOwnedForTest("noads", true);
        Tap("Menu/FinishMenu/Restart", 0);
        Until(() => Screen() == "GameMenu");
        Lose(() =>
        {
            Assert.False(Active("_MESSAGE"));
            return Screen() == "FinishMenu";
        });
        NoExceptions();
    }

    [Fact]
    public void LastMomentAnswerCountsAndLampsGoDark()
    {
        Play();
        Until(() => Open);
        // Answering one frame before 3 s have passed still counts as right, with no error, and 0.7
        // s later every lamp glow is transparent.
        Engine.Run(3f - 1f / 60f);
        Assert.True(Game.canClick);
        Answer(true);
        Engine.Run(0.7f);
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(0f, Col(LampX(i) + "/Glow").a);
            Assert.Equal(0f, Col(LampY(i) + "/Glow").a);
        }
        Engine.Run(0.5f);
        Assert.Equal(0, Gm.Errors);
        Assert.Equal(1, Gm.Score);
        NoExceptions();
    }
}
