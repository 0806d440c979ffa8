// The start: plays Unity's part. It loads the boot scene and reads commands from standard input, one a line
// (see Commands.Usage), printing what happens. Only `quit` or the game's own Application.Quit quits the app.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Commands.Start();
        string line;
        while (!Commands.Quitted && (line = Console.ReadLine()) != null)
            Commands.Execute(line);
    }
}

/// <summary>The typed commands; the tests drive the game with the very same ones.</summary>
public static class Commands
{
    public const string Usage = "commands: wait S | click Type.Method [N] | tap X Y | drag X1 Y1 X2 Y2 | key K | pause | resume | objects [TAG] | texts | prefs | quit";

    /// <summary>True once the app has quit (the `quit` command, or Application.Quit seen after a frame).</summary>
    public static bool Quitted { get; private set; }

    /// <summary>A fresh start at the boot scene (beforeBoot: after the saved prefs are loaded, e.g. for tests).</summary>
    public static void Start(Action beforeBoot = null)
    {
        Quitted = false;
        Engine.Reset();
        beforeBoot?.Invoke();
        Engine.SceneBuilder = Scenes.Build;
        Engine.LoadScene(Scenes.Boot);
    }

    public static void Execute(string line)
    {
        string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#") || Quitted) return;
        try
        {
            switch (a[0].ToLowerInvariant())
            {
                case "wait" when a.Length == 2: Frames((int)Math.Round(Num(a[1]) * 60)); return;
                case "click" when a.Length == 2 || a.Length == 3: Click(a[1], a.Length == 3 ? a[2] : null); return;
                case "tap" when a.Length == 3:
                    Engine.MousePosition = new Vector3(Num(a[1]), Num(a[2]), 0f);
                    Engine.MouseDown(); Frames(1);
                    Engine.MouseUp(); Frames(1);
                    return;
                case "drag" when a.Length == 5:
                    Vector3 p1 = new Vector3(Num(a[1]), Num(a[2]), 0f), p2 = new Vector3(Num(a[3]), Num(a[4]), 0f);
                    Engine.MousePosition = p1;
                    Engine.MouseDown(); Frames(1);
                    for (int i = 1; i <= 10; i++) { Engine.MousePosition = p1 + (p2 - p1) * (i / 10f); Frames(1); }
                    Engine.MouseUp(); Frames(1);
                    return;
                case "key" when a.Length == 2:
                    Engine.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); Frames(1);
                    return;
                case "pause" when a.Length == 1: Engine.Pause(true); return;
                case "resume" when a.Length == 1: Engine.Pause(false); return;
                case "objects" when a.Length <= 2: Objects(a.Length == 2 ? a[1] : null); return;
                case "texts" when a.Length == 1: Texts(); return;
                case "prefs" when a.Length == 1: Prefs(); return;
                case "quit" when a.Length == 1: Quit(); return;
            }
        }
        catch (Exception e)   // a typed command never stops the app: what went wrong is printed
        {
            Engine.Output("bad command: " + line.Trim() + " (" + (e.InnerException ?? e).Message + ")");
            return;
        }
        Engine.Output(Usage);
    }

    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Runs n frames; the app quits after the frame in which the game called Application.Quit.</summary>
    static void Frames(int n)
    {
        for (int i = 0; i < n && !Quitted; i++)
        {
            Engine.Frame();
            if (Engine.QuitRequested) Quit();
        }
    }

    static void Quit()
    {
        Engine.Quit();
        Quitted = true;
        Engine.Output("app quit");
    }

    /// <summary>Calls a public method of the live component of that type name in the scene, as a button wired to it
    /// does (the boot scene's persistent managers, such as User or MyInApp, have no buttons).</summary>
    static void Click(string target, string arg)
    {
        int dot = target.LastIndexOf('.');
        if (dot <= 0) throw new FormatException("Type.Method expected");
        string typeName = target.Substring(0, dot), method = target.Substring(dot + 1);
        Type type = typeof(Manager).Assembly.GetTypes().Concat(typeof(Component).Assembly.GetTypes())
            .FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
        Component c = type == null ? null : UnityEngine.Object.FindObjectsOfType(type).OfType<Component>()
            .FirstOrDefault(x => !Scenes.Persistent(x.gameObject));
        if (c == null) { Engine.Output("click: no live " + typeName + " in the scene"); return; }
        int argc = arg == null ? 0 : 1;
        MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == argc);
        if (m == null) { Engine.Output("click: " + typeName + " has no public method " + method + (argc == 1 ? "(N)" : "()")); return; }
        object[] args = argc == 0 ? new object[0] : new[] { Scenes.ConvertTo(arg, m.GetParameters()[0].ParameterType) };
        Engine.Call(c, method, args);
        Frames(1);
    }

    /// <summary>Active objects with an enabled collider: name, tag, screen point.</summary>
    static void Objects(string tag)
    {
        Camera cam = Camera.main;
        foreach (Collider col in (Collider[])UnityEngine.Object.FindObjectsOfType(typeof(Collider)))
        {
            GameObject go = col.gameObject;
            if (!col.enabled || !go.activeInHierarchy || (tag != null && go.tag != tag)) continue;
            string at = "?";
            if (cam != null)
            {
                Vector3 p = cam.WorldToScreenPoint(go.transform.position);
                at = string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", p.x, p.y);
            }
            Engine.Output(go.name + " [" + go.tag + "] " + at);
        }
    }

    /// <summary>Active Text components: object name and text.</summary>
    static void Texts()
    {
        foreach (Text t in (Text[])UnityEngine.Object.FindObjectsOfType(typeof(Text)))
            if (t.gameObject.activeInHierarchy)
                Engine.Output(t.gameObject.name + ": " + (t.text ?? "").Replace("\n", "\\n"));
    }

    /// <summary>The saved preferences: the PlayerPrefs file of the data folder ("key=" then i: or s: and the value).</summary>
    static void Prefs()
    {
        string file = System.IO.Path.Combine(Engine.DataFolder, "PlayerPrefs.txt");
        if (!System.IO.File.Exists(file)) { Engine.Output("no saved prefs"); return; }
        foreach (string l in System.IO.File.ReadAllLines(file))
        {
            int eq = l.IndexOf('=');
            if (eq > 0) Engine.Output(l.Substring(0, eq) + " = " + (l.Length > eq + 3 && l[eq + 2] == ':' ? l.Substring(eq + 3) : l.Substring(eq + 1)));
        }
    }
}
