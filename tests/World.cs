// Test helpers: each test gets a fresh engine world built through the start's scenes (example/), its own
// PlayerPrefs file, and the game's static state as a new start has it. The server stand-in runs on this machine
// only when a test asks for it (ServerUp); otherwise the fixed hosts point at a closed local port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    protected readonly string prefsFile = Path.GetTempFileName();
    protected string scoresFile;
    WebApplication server;

    protected World()
    {
        ServerDown();
        typeof(Languages).GetField("OnLanguageChanged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Languages.SetLanguage(SystemLanguage.English);
        Engine.Reset(prefsFile);
        foreach (string field in new[] { "fullGameList", "isDownloadRun", "customCallback" })
            typeof(AdsManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((System.Collections.IList)typeof(Console).GetField("currentLogs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        AudioListener.pause = false;
        HighScore.scores.Clear();
        HighScore.localScores = HighScore.defaultScores;
        GameButton.targets = new List<GameButton>();
        GameButton.anim = null;
        Game.Tutorial = true;
        Game.canClick = false;
        Game.canLightClick = false;
        Purchaser.SetOwnedForTest("noads", false);
        UnityEngine.Random.InitState(7);
        Scenes.Register();
    }

    public void Dispose()
    {
        if (server != null)
            server.StopAsync().Wait();
        HttpClient.DefaultProxy = new WebProxy();
        File.Delete(prefsFile);
    }

    // Scene 0 to the main menu: the intro, the load behind the progress screen, Menu's start.
    protected void Boot()
    {
        Engine.LoadScene(0);
        Engine.Run(8f);
    }

    protected void ServerUp(string adsFolder = null)
    {
        scoresFile = Path.GetTempFileName();
        int port = FreePort();
        server = StandInServer.Start(port, scoresFile, adsFolder);
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
    }

    protected static void ServerDown()
    {
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + FreePort());
    }

    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected static GameObject Find(string path)
    {
        GameObject go = Scenes.Find(path);
        Assert.True(go != null, "no object at " + path);
        return go;
    }

    protected static void Tap(string path, float wait = 1f)
    {
        Engine.Tap(Find(path));
        Engine.Run(wait);
    }

    protected static string Text(string path)
    {
        return Find(path).GetComponent<Text>().text;
    }

    protected static bool Active(string path)
    {
        GameObject go = Scenes.Find(path);
        return go != null && go.activeInHierarchy;
    }

    // The screen Menu shows: the one active child of Menu.
    protected static string Screen()
    {
        Transform menu = Find("Menu").transform;
        for (int i = 0; i < menu.childCount; i++)
            if (menu.GetChild(i).gameObject.activeSelf)
                return menu.GetChild(i).name;
        return null;
    }

    protected static void NoExceptions()
    {
        Assert.Empty(Engine.Exceptions);
    }
}
