// The shared test helper: a fresh game per test (its own ZBM_DATA folder unless given one), driven with the
// player's own commands, its printed lines captured.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game : IDisposable
{
    /// <summary>Every line the game and the player printed.</summary>
    public readonly List<string> Lines = new List<string>();
    public readonly string DataFolder;
    readonly bool ownFolder;

    /// <summary>Starts at the boot scene. dataFolder: reuse a ZBM_DATA folder (a second run); server: ZBM_SERVER
    /// (default: a port where nothing answers); beforeBoot: runs after the prefs are loaded, before the boot scene.</summary>
    public Game(string dataFolder = null, string server = "http://127.0.0.1:9/", bool offline = false, Action beforeBoot = null)
    {
        ownFolder = dataFolder == null;
        DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "zbm-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
        Environment.SetEnvironmentVariable("ZBM_DATA", DataFolder);
        Environment.SetEnvironmentVariable("ZBM_SERVER", server);
        Environment.SetEnvironmentVariable("ZBM_OFFLINE", offline ? "1" : null);
        Engine.Output = Lines.Add;
        Commands.Start(beforeBoot);
    }

    /// <summary>Runs player commands ("wait 2", "click LobbyManager.GoToRank", "tap 360 640", ...).</summary>
    public Game Do(params string[] commands)
    {
        foreach (string c in commands) Commands.Execute(c);
        return this;
    }

    /// <summary>Runs frames until the condition holds (at most the given seconds of game time).</summary>
    public bool WaitFor(Func<bool> condition, float seconds = 10f)
    {
        for (int i = 0; i < seconds * 60 && !condition(); i++) Commands.Execute("wait 0.0167");
        return condition();
    }

    /// <summary>Boot, splash and the intro: waits in the lobby until the user is logged in and the fade is over.</summary>
    public Game ToIntro()
    {
        Assert.True(WaitFor(() => Scene == "02_Lobby" && Find<User>().login && !Find<ScreenFade>().fade, 15f), "not logged in at the lobby intro");
        return this;
    }

    /// <summary>ToIntro, then a tap on the intro (a player past the tutorial reaches the lobby menu).</summary>
    public Game ToMenu()
    {
        ToIntro().Do("tap 360 640", "wait 2");
        return this;
    }

    /// <summary>beforeBoot for a returning player: past the tutorial (Aries at level 1), with a nickname unless null.</summary>
    public static Action Returning(string nickname = "ABC")
    {
        return () =>
        {
            ObscuredPrefs.SetString("ItemLevel", "01:00:00:00:00:00:00:00:00:00:00:00");
            if (nickname != null) ObscuredPrefs.SetString("Nickname", nickname);
        };
    }

    /// <summary>Loads a scene of the table at once (as SceneManager.LoadScene outside a frame).</summary>
    public Game Load(string scene)
    {
        Engine.LoadScene(scene);
        return this;
    }

    public string Scene { get { return Engine.ActiveScene; } }

    /// <summary>The live component of type T (also on persistent objects).</summary>
    public T Find<T>() where T : UnityEngine.Object { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }

    public bool Printed(string part) { return Lines.Any(l => l.Contains(part)); }

    /// <summary>The lines printed from now on by these commands.</summary>
    public List<string> Output(params string[] commands)
    {
        int n = Lines.Count;
        Do(commands);
        return Lines.Skip(n).ToList();
    }

    public void Dispose()
    {
        Engine.Output = Console.WriteLine;
        if (ownFolder) try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
