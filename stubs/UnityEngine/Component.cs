// Stand-in for Unity's Component and Behaviour: the link to the GameObject, GetComponent, SendMessage, enabled.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal int order;   // add order

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        internal override string GetName() { return go != null ? go.name : base.GetName(); }
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { Engine.SendMessage(go, methodName, null, false); }
        public void SendMessage(string methodName, object value) { Engine.SendMessage(go, methodName, value, true); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled here only stores the flag, unlike Unity, which also calls OnEnable or
        /// OnDisable when the flag changes on an active object.
        /// </summary>
        public bool enabled { get; set; } = true;
    }
}
