using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScoreTests : World
{
    const string F = "Menu/FinishMenu/", R = "Menu/Records/";
    /// <summary>
    /// Ten "x|5000" entries joined by "||" fill the device list with scores that none of these
    /// tests beats.
    /// </summary>
    static readonly string Full = string.Join("||", Enumerable.Repeat("x|5000", 10));

    // Server entries as (days ago, name, stored score).
    void Stored(params (int days, string name, int score)[] entries)
    {
        // Each line is the UTC tick count for that many days back, then the name and score,
        // separated by "|".
        File.WriteAllLines(scoresFile, entries.Select(e => DateTime.UtcNow.AddDays(-e.days).Ticks + "|" + e.name + "|" + e.score));
    }

    static void Saved(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        // Saving writes the value to the test's prefs file, so Boot reads it at startup.
        PlayerPrefs.Save();
    }

    // What Game's finish does after the game-over offer: the score stays, the finish screen shows.
    static void Finish(int score)
    {
        Game.instance.Score = score;
        Menu.ChangeMenu("FinishMenu");
        // Two seconds lets the finish screen settle and finish any upload before the test asserts.
        Engine.Run(2);
    }

    static void Row(string n, string name, string score)
    {
        Assert.Equal(name, Text(R + "Scores/" + n + "/Name"));
        Assert.Equal(score, Text(R + "Scores/" + n + "/Score"));
    }

    [Fact]
    public void FinishSavesAndUploadsARecord()
    {
        ServerUp();
        Saved("Nickname", "Ann");
        Boot();
        Finish(1234);
        Assert.Equal("New record!\nScore: 1234", Text(F + "Title"));
        Assert.False(ProgressScreen.IsShowing);
        // Ann's entry goes at the top of the device list, ahead of the "noname" default entries.
        Assert.StartsWith("Ann|1334||noname|9||", PlayerPrefs.GetString("Scores"));
        Assert.EndsWith("|Ann|1334", File.ReadAllText(scoresFile).Trim());
        Tap(F + "Records", 2);
        Assert.Equal("Records", Screen());
        Row("01", "Ann", "1 234");
        Finish(0);
        Assert.Equal("Game over\nScore: 0", Text(F + "Title"));
        Tap(F + "Back");
        Assert.Equal("MainMenu", Screen());
        Finish(0);
        Tap(F + "Restart", 3);
        Assert.Equal("GameMenu", Screen());
        Assert.Equal(1, Game.instance.tutorial);
        NoExceptions();
    }

    [Fact]
    public void UnderTheServersMinimumIsNoRecord()
    {
        ServerUp();
        // The ten server scores are 300 to 1200, so the server's lowest is 300.
        Stored(Enumerable.Range(1, 10).Select(i => (0, "s" + i, 200 + i * 100)).ToArray());
        Saved("Scores", Full);
        Boot();
        // 150 is stored as 250, which is under 300, so it is no record and nothing is uploaded.
        Finish(150);
        Assert.Equal("Game over\nScore: 150", Text(F + "Title"));
        Assert.Equal(10, File.ReadAllLines(scoresFile).Length);
        // 250 is stored as 350, which beats 300, so it is uploaded, but the full device list is
        // left unchanged.
        Finish(250);
        Assert.Equal("New record!\nScore: 250", Text(F + "Title"));
        Assert.Equal(11, File.ReadAllLines(scoresFile).Length);
        Assert.Equal(Full, PlayerPrefs.GetString("Scores"));
        ServerDown();
        // With the server down and the device list full of 5000s, 260 gives no record.
        Finish(260);
        Assert.Equal("Game over\nScore: 260", Text(F + "Title"));
        NoExceptions();
    }

    [Fact]
    public void RecordsListsFromTheServer()
    {
        ServerUp();
        // Ann and Bob show under Daily, Cid from yesterday is the last winner, and Old, at 400
        // days back, shows only under All time.
        Stored((0, "Ann", 1334), (0, "Bob", 600), (1, "Cid", 900), (400, "Old", 5100));
        Saved("Scores", "Me|350||noname|8");
        Boot();
        Engine.Tap(Find("Menu/MainMenu/Records"));
        while (Screen() != "Records")
            Engine.Step();
        Assert.True(ProgressScreen.IsShowing);
        Engine.Run(2);
        Assert.False(ProgressScreen.IsShowing);
        Assert.Equal("Daily", Text(R + "Type"));
        Assert.Equal("01", Text(R + "Scores/01/Nth"));
        Row("01", "Ann", "1 234");
        Row("02", "Bob", "500");
        Row("03", "-", "-");
        Assert.Equal("Last winner: Cid - 800", Text(R + "Winner"));
        Assert.False(Active(R + "Error"));
        string[] types = { "Weekly", "Monthly", "All time", "On this device", "Daily" };
        foreach (string type in types)
        {
            Tap(R + "Next", 0.1f);
            Assert.Equal(type, Text(R + "Type"));
            if (type == "All time")
                Row("01", "Old", "5 000");
            if (type == "On this device")
                Row("01", "Me", "250");
        }
        Tap(R + "Prev", 0.1f);
        Assert.Equal("On this device", Text(R + "Type"));
        Tap(R + "Next", 0.1f);
        ServerDown();
        Tap(R + "Refresh", 2);
        Assert.True(Active(R + "Error"));
        Assert.False(Find(R + "Scores/01/Name").GetComponent<Text>().enabled);
        Assert.False(ProgressScreen.IsShowing);
        Tap(R + "Back");
        Assert.Equal("MainMenu", Screen());
        NoExceptions();
    }

    [Fact]
    public void ListParsingAndLocalInsertion()
    {
        Boot();
        Tap("Menu/MainMenu/Records", 2);
        string list = "A|12445||B|400||noname|7";
        // The first four "|||" sections are the lists, and the fifth holds the last winners,
        // picked by the index passed in.
        string get = string.Join("|||", list, list, list, list, "W|250||-|0||M|5");
        Assert.True(HighScore.ParseString(get, 0));
        Row("01", "A", "12 345");
        Row("02", "B", "300");
        Row("03", "-", "-");
        Assert.True(Find(R + "Scores/01/Name").GetComponent<Text>().enabled);
        Assert.Equal("Last winner: W - 150", Text(R + "Winner"));
        Assert.True(HighScore.ParseString(get, 1));
        Assert.Equal("Last winner: - ", Text(R + "Winner"));
        // With only two sections, parsing fails and the name texts are hidden.
        Assert.False(HighScore.ParseString("A|500|||B|400", 2));
        Assert.False(Find(R + "Scores/01/Name").GetComponent<Text>().enabled);

        Saved("Scores", "a|500||b|300||c|100");
        string answer = null;
        // n is placed by score and c drops off, so the list keeps three entries; with the server
        // down, the callback gets "Error".
        HighScore.Upload("n|400", r => answer = r);
        Engine.Run(1);
        Assert.Equal("a|500||n|400||b|300", PlayerPrefs.GetString("Scores"));
        Assert.Equal("Error", answer);
        // 50 is below every saved score, so the device list stays the same.
        HighScore.Upload("m|50", r => { });
        Assert.Equal("a|500||n|400||b|300", PlayerPrefs.GetString("Scores"));
        Engine.Run(1);
        NoExceptions();
    }
}
