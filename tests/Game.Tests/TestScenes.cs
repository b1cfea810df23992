// Shared set-up for tests that run the game's scenes: a fresh engine state, a server stand-in on a free port, the start through the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GameMessages;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public static class TestScenes
{
    /// <summary>As a new process would start: no objects, no managers, no login, a new data folder (or the given one; a left temp one is deleted).</summary>
    public static void Reset(string dataFolder = null)
    {
        SceneManager.RegisterBuilder("Empty", () => { });
        SceneManager.LoadScene("Empty");
        PlayerLoop.RunFrame();
        foreach (var go in PlayerLoop.Roots) UnityEngine.Object.DestroyImmediate(go);
        GameSettings.Inst = null;
        GameHttpManager.Inst = null;
        GameUploadManager.Inst = null;
        ErrorLogger.Inst = null;
        StatisticsReport.Inst = null;
        ShareManager.Inst = null;
        typeof(Application).GetField("logMessageReceived", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(Application).GetProperty("quitRequested").SetValue(null, false);
        string old = Application.dataFolder;
        Application.dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
        if (old != Application.dataFolder && Path.GetFileName(old).StartsWith("gametests-") && Directory.Exists(old))
            Directory.Delete(old, true);
        // Its statics as its static constructor leaves them (which .NET runs once only): the history read from the new folder.
        foreach (var f in typeof(LocalPlayerDatabase).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        LocalPlayerDatabase.HistoryAccounts = (List<LocalPlayerDatabase.HistoryAccount>)typeof(LocalPlayerDatabase)
            .GetMethod("GetHistoryAccounts", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        GameRuntimeMP.IsNoticeShowed = false;
        DebugInfoUI.show = false;
        PlayerLoop.Paced = false;
        cn.sharesdk.unity3d.ShareSDK.Result = cn.sharesdk.unity3d.ResponseState.Success;
        DCAgent.Records.Clear();
        SceneBuilders.RegisterAll();
    }

    public static GameServer.LobbyServer Server(int port = 0, string stateFile = null)
    {
        var server = new GameServer.LobbyServer(port) { Log = TextWriter.Null, StateFile = stateFile };
        server.Start();
        return server;
    }

    /// <summary>Loads Loading (or runs start) against the server and runs until the lobby has its data (two more player infos answered).</summary>
    public static void StartGame(GameServer.LobbyServer server, Action start = null)
    {
        int infos = server.Received<HttpRequestPlayerInfo>().Count;
        Program.ServerUrl = server.URL;
        (start ?? (() => SceneManager.LoadScene("Loading")))();
        RunUntil(() => SceneManager.GetActiveScene().name == "Lobby" && server.Received<HttpRequestPlayerInfo>().Count == infos + 2 && !Find("GameHttpManager/Wait").activeSelf);
    }

    /// <summary>Runs frames (unpaced, letting the HTTP threads work) until done, failing after maxFrames.</summary>
    public static void RunUntil(Func<bool> done, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            PlayerLoop.RunFrame();
            Thread.Sleep(1);
        }
        Assert.True(done());
    }

    /// <summary>The object at a slash-separated name path from a root, active or not.</summary>
    public static GameObject Find(string path)
    {
        var parts = path.Split('/');
        var go = PlayerLoop.Roots.Last(r => r.name == parts[0]);
        for (int i = 1; i < parts.Length; i++)
            go = Enumerable.Range(0, go.transform.childCount).Select(c => go.transform.GetChild(c).gameObject).First(c => c.name == parts[i]);
        return go;
    }

    public static List<GameObject> Children(string path)
    {
        var t = Find(path).transform;
        return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).gameObject).ToList();
    }

    /// <summary>Opens a player's space through a PlayerSpaceButton, as a list row does.</summary>
    public static void OpenSpace(uint id)
    {
        UILobby.Current.Popup(Find("Lobby/PlayerDetail").GetComponent<UIPopup>());
        var button = Find("Lobby/PlayerDetail/Space").GetComponent<PlayerSpaceButton>();
        button.SetPlayerID(id);
        button.GetComponent<Button>().onClick.Invoke();
    }

    public static string TextOf(string path) { return Find(path).GetComponent<Text>().text; }
}
