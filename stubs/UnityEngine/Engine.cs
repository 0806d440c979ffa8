// Stand-in for the Unity player loop: the object registry, scene loads, frames, messages, coroutines and invokes; the player and the tests drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static Action<string> Output = Console.WriteLine;
        // Builds scene NAME's objects; false when the scene table has no such scene.
        public static Func<string, bool> SceneBuilder;
        public static event Action<float> Ticking;
        public static event Action Resetting;

        public static string ActiveScene { get; private set; } = "";
        public static bool QuitRequested { get; internal set; }

        public static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("ZBM_DATA");
                return string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder;
            }
        }

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();   // in the order they were added
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static bool dirty;
        internal static int addCount;   // components added so far, for their add order
        static List<Component> built;   // components added while a scene builder runs
        static bool inFrame, loading;
        static string pendingScene;

        const double Epsilon = 1e-6;

        // ---- input injection ----
        public static Vector3 MousePosition { get { return Input.mousePosition; } set { Input.mousePosition = value; } }
        public static void MouseDown() { Input.downThisFrame = true; Input.held = true; }
        public static void MouseUp() { Input.upThisFrame = true; Input.held = false; }
        public static void KeyDown(KeyCode key) { Input.keysDown.Add(key); }

        // ---- scenes ----
        // At the end of the current frame, or at once outside a frame.
        public static void LoadScene(string name)
        {
            if (inFrame || loading) pendingScene = name;
            else DoLoad(name);
        }

        static void DoLoad(string name)
        {
            loading = true;
            try
            {
                List<GameObject> doomed = new List<GameObject>();
                foreach (GameObject go in gameObjects)
                    if (!go.destroyed && go.transform.parentT == null && !go.asset && !go.persistent) doomed.Add(go);
                built = new List<Component>();
                bool found;
                try { found = SceneBuilder != null && SceneBuilder(name); }
                catch (Exception e) { Debug.LogException(e); found = true; }
                List<Component> added = built;
                built = null;
                // An unknown scene only prints this line and leaves the current scene and its
                // objects as they are. Unity logs an error for a scene it cannot load and likewise
                // loads nothing.
                if (!found) Output("scene " + name + " (not in the scene table)");
                else
                {
                    foreach (GameObject go in doomed) Object.Destroy(go);
                    ActiveScene = name;
                    Output("scene " + name);
                }
                foreach (Component c in added) Awake(c);
            }
            finally { loading = false; }
        }

        // A prefab: an asset GameObject, not in the scene (no Find, no messages, no hits) until instantiated.
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.asset = true;
            return go;
        }

        // ---- frames ----
        public static void Frame()
        {
            if (inFrame) return;
            inFrame = true;
            try
            {
                if (dirty) Compact();
                Time.Advance();
                List<MonoBehaviour> behaviours = Behaviours();   // components added during this frame wait for the next
                foreach (MonoBehaviour mb in behaviours)
                    if (mb.awoken && !mb.started && mb.enabled && Live(mb))
                    {
                        mb.started = true;
                        if (Send(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, null);
                    }
                // Only Start and Update are sent each frame. Unlike Unity, no behaviour here
                // receives FixedUpdate or LateUpdate, even if it declares them.
                foreach (MonoBehaviour mb in behaviours)
                    if (mb.started && mb.enabled && Live(mb)) Send(mb, "Update");
                StepCoroutines();
                StepInvokes();
                if (Ticking != null)
                    foreach (Action<float> tick in Ticking.GetInvocationList())
                        try { tick(Time.deltaTime); } catch (Exception e) { Debug.LogException(e); }
                foreach (Component c in components)
                    if (c is AudioSource a && !a.destroyed) a.Advance(Time.unscaledDeltaTime);
                Input.EndFrame();
            }
            finally { inFrame = false; }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                DoLoad(name);
            }
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in Behaviours()) if (mb.awoken && Live(mb)) Send(mb, "OnApplicationPause", paused);
        }

        public static void Quit()
        {
            foreach (MonoBehaviour mb in Behaviours()) if (mb.awoken && Live(mb)) Send(mb, "OnApplicationQuit");
        }

        // For tests: no objects, time 0, no input, PlayerPrefs reloaded from the data folder.
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray()) Object.Destroy(go);
            gameObjects.Clear();
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            dirty = false;
            built = null;
            inFrame = loading = false;
            pendingScene = null;
            ActiveScene = "";
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            PlayerPrefs.Load();
            Resetting?.Invoke();
        }

        // Calls a public or private method by name, as a button does; exceptions are printed and swallowed.
        public static object Call(Component target, string method, params object[] args)
        {
            if (target == null) { Output("Call " + method + ": no target"); return null; }
            args = args ?? new object[0];
            MethodInfo m = null;
            for (Type t = target.GetType(); t != null && m == null; t = t.BaseType)
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (candidate.Name != method) continue;
                    ParameterInfo[] ps = candidate.GetParameters();
                    int required = 0;
                    foreach (ParameterInfo p in ps) if (!p.HasDefaultValue) required++;
                    if (args.Length >= required && args.Length <= ps.Length && (m == null || ps.Length == args.Length)) m = candidate;
                }
            if (m == null) { Output("Call: " + target.GetType().Name + " has no method " + method + " taking " + args.Length + " argument(s)"); return null; }
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] values = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                    values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
                return m.Invoke(m.IsStatic ? null : target, values);
            }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // ---- internals used by the other stand-ins ----
        static bool Live(Component c) { return !c.destroyed && c.gameObject.activeInHierarchy && c.gameObject.InScene; }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (Component c in components) if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
            return list;
        }

        static void Compact()
        {
            dirty = false;
            gameObjects.RemoveAll(go => go.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        // New components: Awake now, or after the scene builder returns.
        internal static void Created(List<Component> added)
        {
            if (built != null) built.AddRange(added);
            else foreach (Component c in added) Awake(c);
        }

        // Awake is sent once, when the object is (or becomes) active in the scene.
        static void Awake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken && Live(mb))
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
        }

        // Deactivation stops the object's coroutines and audio at once (as Unity does); nothing checks it per frame.
        internal static void ActiveChanged(GameObject go)
        {
            Component[] inside = go.GetComponentsInChildren<Component>(true);
            if (go.activeInHierarchy)
            {
                if (built != null) return;
                Array.Sort(inside, (a, b) => a.order.CompareTo(b.order));
                foreach (Component c in inside) Awake(c);
            }
            else
            {
                foreach (Coroutine co in coroutines) if (!co.owner.gameObject.activeInHierarchy) co.done = true;
                foreach (Component c in inside) if (c is AudioSource a) a.Stop();
            }
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        // A method by name with that many parameters, public or private, declared on the type or a base type.
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            if (methods.TryGetValue((type, name, parameters), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameters) { found = m; break; }
            methods[(type, name, parameters)] = found;
            return found;
        }

        // Sends a message if the component has it; exceptions are printed.
        internal static object Send(Component target, string message, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), message, args.Length);
            return m == null ? null : Invoke(target, m, args);
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = FindMethod(c.GetType(), methodName, 1);
                if (m != null) { Invoke(c, m, new[] { hasValue ? value : m.GetParameters()[0].DefaultValue }); received = true; continue; }
                m = FindMethod(c.GetType(), methodName, 0);
                if (m != null) { Invoke(c, m, new object[0]); received = true; }
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, string methodName, object value, bool hasValue)
        {
            MethodInfo m = FindMethod(owner.GetType(), methodName, hasValue ? 1 : 0) ?? FindMethod(owner.GetType(), methodName, hasValue ? 0 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? new object[0] : new[] { hasValue ? value : m.GetParameters()[0].DefaultValue };
            IEnumerator routine = Invoke(owner, m, args) as IEnumerator;
            return routine == null ? null : StartCoroutine(owner, routine, methodName);
        }

        // Runs at once up to the first yield.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            c.frame = Time.frameCount;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.done) return;
            if (!more)
            {
                c.done = true;
                Coroutine parent = c.waiter;
                if (parent != null && !parent.done && parent.wait == c) Advance(parent);
                return;
            }
            object y = c.routine.Current;
            c.wait = y;
            if (y is WaitForSeconds w) c.resumeAt = Time.now + w.seconds;
            else if (y is Coroutine child) child.waiter = c;
            else if (y is IEnumerator nested && !(y is CustomYieldInstruction))
            {
                Coroutine inner = new Coroutine(c.owner, nested, null) { waiter = c };
                c.wait = inner;
                coroutines.Add(inner);
                Advance(inner);
            }
        }

        static bool Ready(Coroutine c)
        {
            object w = c.wait;
            if (w is WaitForSeconds) return Time.now >= c.resumeAt - Epsilon;
            if (w is Coroutine child) return child.done;
            if (w is CustomYieldInstruction custom) return !custom.keepWaiting;
            return true;
        }

        static void StepCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                if (c.frame == Time.frameCount) continue;
                bool ready;
                try { ready = Ready(c); }
                catch (Exception e) { Debug.LogException(e); c.done = true; continue; }
                if (ready) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- invokes (scaled time) ----
        static void StepInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.cancelled) continue;
                if (i.owner.destroyed) { i.cancelled = true; continue; }
                if (Time.now < i.due - Epsilon) continue;
                if (i.rate > 0) i.due += i.rate; else i.cancelled = true;
                MethodInfo m = FindMethod(i.owner.GetType(), i.methodName, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.methodName + " couldn't be called.");
                else Invoke(i.owner, m, new object[0]);
            }
            invokes.RemoveAll(i => i.cancelled);
        }
    }
}
