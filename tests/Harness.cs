// The shared test helper: a fresh game per test (its own ZBM_DATA folder unless given one), driven with the
// player's own commands, its printed lines captured.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The environment variables, Engine.Output and the statics are process-wide, which is why the
/// assembly runs its tests one at a time.
/// </summary>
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
        // Dispose deletes the folder only when the Game created it. A folder passed in stays for a
        // second run.
        ownFolder = dataFolder == null;
        DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "zbm-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
        // These are set before Commands.Start so that boot reads this test's values.
        Environment.SetEnvironmentVariable("ZBM_DATA", DataFolder);
        Environment.SetEnvironmentVariable("ZBM_SERVER", server);
        // Passing null removes the variable, so offline mode from an earlier test does not carry
        // over.
        Environment.SetEnvironmentVariable("ZBM_OFFLINE", offline ? "1" : null);
        // Game output is captured here until Dispose puts the console back.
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
        // The loop runs 60 one-frame waits per second of game time. The condition is checked once
        // more after the loop, so it also counts if it becomes true on the last frame.
        for (int i = 0; i < seconds * 60 && !condition(); i++) Commands.Execute("wait 0.0167");
        return condition();
    }

    /// <summary>Boot, splash and the intro: waits in the lobby until the user is logged in and the fade is over.</summary>
    public Game ToIntro()
    {
        // Boot, splash and login get 15 seconds of game time.
        Assert.True(WaitFor(() => Scene == "02_Lobby" && Find<User>().login && !Find<ScreenFade>().fade, 15f), "not logged in at the lobby intro");
        return this;
    }

    /// <summary>ToIntro, then a tap on the intro (a player past the tutorial reaches the lobby menu).</summary>
    public Game ToMenu()
    {
        ToIntro().Do("tap 360 640", "wait 2");
        return this;
    }

    /// <summary>beforeBoot for a returning player: past the tutorial (Aries at level 1 unless other item levels), with a
    /// nickname unless null; coins, the highest stage open and the stage progress saved when given; Random seeded when
    /// given (the same blocks every run); then the more prefs.</summary>
    public static Action Returning(string nickname = "ABC", string items = null, int? coins = null, int? maxStage = null,
        string progress = null, int? seed = null, Action more = null)
    {
        return () =>
        {
            // The seed is set first, so every draw of Random after boot follows it.
            if (seed != null) UnityEngine.Random.InitState(seed.Value);
            // If no item levels are given, Aries (the first entry) is at 1 and the other eleven
            // are at 0.
            ObscuredPrefs.SetString("ItemLevel", items ?? "01:00:00:00:00:00:00:00:00:00:00:00");
            if (nickname != null) ObscuredPrefs.SetString("Nickname", nickname);
            if (coins != null) ObscuredPrefs.SetInt("Coin", coins.Value);
            if (maxStage != null) ObscuredPrefs.SetInt("MaxStage", maxStage.Value);
            if (progress != null) ObscuredPrefs.SetString("StageProgress", progress);
            // The extra prefs run last, so they can overwrite any default above.
            more?.Invoke();
        };
    }

    /// <summary>The taps ("tap X Y") on the landed blocks whose tag starts so (Y, R, G, B, ITEM_; null: any) that the ray
    /// from their screen point reaches first; among: the blocks to look at (default: every box collider).</summary>
    public static IEnumerable<string> Taps(string tag, IEnumerable<BoxCollider> among = null)
    {
        Camera cam = Camera.main;
        foreach (BoxCollider c in among ?? (BoxCollider[])UnityEngine.Object.FindObjectsOfType(typeof(BoxCollider)))
        {
            // Disabled colliders and ones tagged "ready" are skipped. A null tag becomes "", which
            // every tag starts with.
            if (!c.enabled || c.tag == "ready" || !c.tag.StartsWith(tag ?? "")) continue;
            Vector3 p = cam.WorldToScreenPoint(c.transform.position);
            // Rounding makes the ray start from the same whole pixel that the tap command will
            // use.
            p = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), 0f);
            // A block is offered only if it is the first thing hit within 100 units, so covered
            // blocks are left out.
            if (Physics.Raycast(cam.ScreenPointToRay(p), out RaycastHit hit, 100f) && hit.collider == c)
                yield return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y);
        }
    }

    /// <summary>The first of Taps, or null.</summary>
    public static string TapOn(string tag, IEnumerable<BoxCollider> among = null) { return Taps(tag, among).FirstOrDefault(); }

    /// <summary>Taps a block of that colour (any colour if null) as soon as there is one and when holds.</summary>
    public Game Tap(string tag, Func<bool> when = null, float seconds = 20f)
    {
        Assert.True(WaitFor(() => TapOn(tag) != null && (when == null || when()), seconds), "no block " + tag + " to tap");
        // The tap is computed again at the moment of tapping, because blocks may have moved during
        // the wait.
        return Do(TapOn(tag));
    }

    /// <summary>A pair of beat notes is less than closer and at least apart apart (by default: a tap now is on the beat).</summary>
    public static bool OnBeat(Image[] notes, float closer = 150f, float apart = 0f)
    {
        // Notes are paired 0–1, 2–3, 4–5, 6–7, so at least eight notes are needed.
        for (int i = 0; i < 8; i += 2)
        {
            float d = Vector3.Distance(notes[i].transform.localPosition, notes[i + 1].transform.localPosition);
            // apart is an inclusive lower bound and closer an exclusive upper bound. With the
            // defaults, a pair at 149 counts and one at 150 does not.
            if (d >= apart && d < closer) return true;
        }
        return false;
    }

    /// <summary>The blocks a link of each colour takes.</summary>
    public static readonly Dictionary<string, int> LinkLength = new Dictionary<string, int> { { "Y", 1 }, { "R", 2 }, { "G", 3 }, { "B", 4 } };

    /// <summary>Loads a scene of the table at once (as SceneManager.LoadScene outside a frame).</summary>
    public Game Load(string scene)
    {
        Engine.LoadScene(scene);
        return this;
    }

    public string Scene { get { return Engine.ActiveScene; } }

    /// <summary>The live component of type T (also on persistent objects).</summary>
    public T Find<T>() where T : UnityEngine.Object { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }

    /// <summary>A field the server stand-in keeps of the one user (Server.txt: a line of KEY=VALUE fields split by tabs).</summary>
    public string Server(string key)
    {
        string line = File.ReadAllLines(Path.Combine(DataFolder, "Server.txt")).Single();
        // Single throws unless the file has exactly one line and that line has exactly one field
        // with this key.
        return line.Split('\t').Single(f => f.StartsWith(key + "=")).Substring(key.Length + 1);
    }

    /// <summary>The server's score on a board (0 total, 1 Challenge, 2 NoMercy, 3 SuddenDeath, 4 DoubleStep, 5 OffBeat, 6 DontStop).</summary>
    public int ServerScore(int board) { return int.Parse(Server("Scores").Split(':')[board]); }

    public bool Printed(string part) { return Lines.Any(l => l.Contains(part)); }

    /// <summary>The lines printed from now on by these commands.</summary>
    public List<string> Output(params string[] commands)
    {
        // Lines printed before the commands are skipped by count.
        int n = Lines.Count;
        Do(commands);
        return Lines.Skip(n).ToList();
    }

    public void Dispose()
    {
        Engine.Output = Console.WriteLine;
        // A folder that cannot be deleted is left in place instead of failing the test.
        if (ownFolder) try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
