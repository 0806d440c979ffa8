using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class ArcadeBTests
{
    readonly ITestOutputHelper o;
    public ArcadeBTests(ITestOutputHelper o) { this.o = o; }

    static string TapOn(string tag)
    {
        Camera cam = Camera.main;
        foreach (BoxCollider c in (BoxCollider[])UnityEngine.Object.FindObjectsOfType(typeof(BoxCollider)))
        {
            if (!c.enabled || c.tag != tag) continue;
            Vector3 p = cam.WorldToScreenPoint(c.transform.position);
            if (Physics.Raycast(cam.ScreenPointToRay(p), out RaycastHit hit, 100) && hit.collider == c)
                return string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", p.x, p.y);
        }
        return null;
    }

    static bool OnBeat(Image[] notes)
    {
        for (int i = 0; i < 8; i += 2)
            if (Vector3.Distance(notes[i].transform.localPosition, notes[i + 1].transform.localPosition) < 150f) return true;
        return false;
    }

    [Fact]
    public void ExploreDS()
    {
        using (var g = new Game(beforeBoot: Game.Returning()))
        {
            g.ToMenu();
            UnityEngine.Random.InitState(1);
            g.Find<SoundManager>().selectedBGM = 13;
            g.Find<Manager>().loadingSceneName = "StageDontStop";
            g.Load("Loading");
            Assert.True(g.WaitFor(() => g.Scene == "StageDontStop", 3));
            var m = g.Find<DontStopManager>();
            g.Do("wait 10");
            float beat = m.beat;
            float h0 = m.hpGage.value;
            for (int i = 0; i < 8; i++) g.Do("tap 20 20", "wait " + (beat - 2f / 60).ToString(CultureInfo.InvariantCulture));
            float h1 = m.hpGage.value;
            g.Do("wait " + (beat * 8).ToString(CultureInfo.InvariantCulture));
            float h2 = m.hpGage.value;
            o.WriteLine($"{h0} {h1} {h2} {beat}");
            g.Do("wait 12", "texts", "prefs");
            foreach (var l in g.Lines) o.WriteLine(l);
        }
    }

    [Fact]
    public void Explore()
    {
        using (var g = new Game(beforeBoot: Game.Returning()))
        {
            g.ToMenu();
            UnityEngine.Random.InitState(1);
            g.Find<SoundManager>().selectedBGM = 13;
            g.Find<Manager>().loadingSceneName = "StageOffBeat";
            g.Load("Loading");
            Assert.True(g.WaitFor(() => g.Scene == "StageOffBeat", 3));
            var m = g.Find<OffBeatManager>();
            float t0 = Time.time;
            Assert.True(g.WaitFor(() => m != null && TapOn("B") != null && !OnBeat(m.movingNote), 20));
            o.WriteLine("off " + (Time.time - t0) + " " + TapOn("B"));
            g.Do(TapOn("B"), "texts");
            Assert.True(g.WaitFor(() => TapOn("Y") != null && OnBeat(m.movingNote), 20));
            o.WriteLine("on " + (Time.time - t0) + " " + TapOn("Y"));
            g.Do(TapOn("Y"), "texts");
            o.WriteLine("hp " + m.hpGage.value);
            g.Do("wait 12", "texts", "prefs");
            foreach (var l in g.Lines) o.WriteLine(l);
            o.WriteLine(System.IO.File.ReadAllText(System.IO.Path.Combine(g.DataFolder, "Server.txt")));
        }
    }
}
