// Stand-in for the Unity engine (UnityEngine): GameObject, a named holder of components in the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep, asset;
        bool selfActive = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            UnityPlayer.Add(this, new Transform());
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy { get { return selfActive && !asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (value == selfActive) return;
            selfActive = value;
            UnityPlayer.Refresh(this);
        }

        public Component AddComponent(Type type) { return UnityPlayer.AddComponent(this, type); }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponentInChildren(Type type) { return InChildren(type).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public Component[] GetComponentsInChildren(Type type) { return InChildren(type).ToArray(); }
        public T[] GetComponentsInChildren<T>() { return InChildren(typeof(T)).Cast<T>().ToArray(); }

        IEnumerable<Component> InChildren(Type type)
        {
            if (!activeInHierarchy) yield break;
            foreach (var c in components) if (type.IsInstanceOfType(c)) yield return c;
            foreach (var child in transform.children.ToArray())
                foreach (var c in child.gameObject.InChildren(type)) yield return c;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!UnityPlayer.Message(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public static GameObject Find(string name)
        {
            foreach (var go in UnityPlayer.Objects())
                if (go.activeInHierarchy && (name.Contains("/") ? ("/" + Path(go.transform)).EndsWith("/" + name.TrimStart('/')) : go.name == name))
                    return go;
            return null;
        }
        static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
