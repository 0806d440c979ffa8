// Stand-in for Unity's GameObject: components, tags, active state, scene membership (prefabs are assets, not in the scene).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, persistent, asset;
        readonly Transform tr;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.gameObjects.Add(this);
            tr = new Transform();
            Attach(tr);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// This stub accepts any string as a tag, while Unity throws when code sets a tag that is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (tr.parentT == null || tr.parentT.gameObject.activeInHierarchy); } }

        // false for prefabs (Engine.Prefab) and everything under them
        internal bool InScene { get { return !tr.root.gameObject.asset; } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (activeInHierarchy != was) Engine.ActiveChanged(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        // This object and its children, depth first; inactive objects only when includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(tr, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components) if (c is T x) found.Add(x);
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            Engine.Created(new List<Component> { c });
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            c.order = Engine.addCount++;
            components.Add(c);
            Engine.components.Add(c);
        }

        /// <summary>
        /// In this stub, an undefined tag finds nothing and the method returns an empty array,
        /// while Unity throws a UnityException for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Engine.gameObjects)
                if (!go.destroyed && go.tag == tag && go.InScene && go.activeInHierarchy) found.Add(go);
            return found.ToArray();
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (Transform child in tr.children.ToArray()) child.gameObject.DestroyTree();
            if (tr.parentT != null) tr.parentT.children.Remove(tr);
            tr.parentT = null;
            foreach (Component c in components) c.destroyed = true;
            destroyed = true;
        }
    }
}
