// Starts the game as the host does, on a fresh save folder, and drives it as a player's taps would.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    // A new process's state: nothing alive, no services, no match setup; then the host's start.
    public static string Launch(string saveDir = null)
    {
        EngineLoop.Reset();
        PlayFab.PlayFabServer.Reset();
        PhotonTestPeer.ResetCloud();
        GooglePlayGames.PlayGamesPlatform.Reset();
        GameDatabase.Match = null;
        // The store's controller is static in Shop, and a paid purchase is only ever this test's own.
        typeof(Shop).GetField("_storeController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        UnityEngine.Purchasing.FakeStore.NextPurchaseSucceeds = false;
        saveDir = saveDir ?? Directory.CreateTempSubdirectory("save").FullName;
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", saveDir);
        Program.Boot();
        return saveDir;
    }

    public static void Click(string name, float seconds = 0.5f)
    {
        GameObject target = SceneKit.Find(name);
        Assert.True(target != null, "no active object " + name);
        PointerInput.Click(target);
        EngineLoop.Run(seconds);
    }

    public static string Text(string name)
    {
        return SceneKit.Find(name).GetComponent<UnityEngine.UI.Text>().text;
    }

    // The value written under a tag of the save file, as its text.
    public static string Saved(string saveDir, string tag)
    {
        string line = File.ReadAllLines(Path.Combine(saveDir, SaveManager._savePath)).FirstOrDefault(l => l.StartsWith(tag + "\t"));
        return line?.Substring(tag.Length + 1);
    }
}
