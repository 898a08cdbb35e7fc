// Stand-in for the Unity player: the scene's objects, the frame loop, messages, Destroy, Instantiate and level loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        public static float FrameTime = 1f / 60f;
        public static bool QuitRequested;
        public static readonly List<Exception> Errors = new List<Exception>();
        static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        static string nextLevel;
        static int holding;

        public static void RegisterScene(string name, Action build)
        {
            if (!scenes.ContainsKey(name)) sceneNames.Add(name);
            scenes[name] = build;
        }

        public static GameObject Prefab(string name) { return new GameObject(name) { asset = true, keep = true }; }

        public static void LoadLevel(string name)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException("Level '" + name + "' is not registered");
            nextLevel = name;
            if (!inFrame) Load();
        }
        internal static void LoadLevel(int index) { LoadLevel(sceneNames[index]); }

        static bool inFrame;
        static void Load()
        {
            var name = nextLevel;
            nextLevel = null;
            foreach (var go in Objects().Where(g => g.transform.parent == null && !g.keep).ToArray()) DestroyNow(go);
            Application.loadedLevelName = name;
            Application.loadedLevel = sceneNames.IndexOf(name);
            Time.levelStart = Time.time;
            Hold(scenes[name]);
        }

        public static void Frame()
        {
            inFrame = true;
            Time.frameCount++;
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            for (var pending = scripts.Where(m => m.live && !m.started).ToArray(); pending.Length > 0; pending = scripts.Where(m => m.live && !m.started).ToArray())
                foreach (var m in pending)
                    if (m.live && !m.started)
                    {
                        m.started = true;
                        if (Call(m, "Start") is IEnumerator e) StartCoroutine(m, e);
                    }
            Pass("Update");
            foreach (var c in routines.ToArray()) if (!c.done && c.frame != Time.frameCount) c.Step();
            routines.RemoveAll(c => c.done);
            Pass("LateUpdate");
            GUIHost.BeginFrame();
            Pass("OnGUI");
            foreach (var d in doomed.ToArray())
                if (d.Value <= Time.time) { doomed.Remove(d); DestroyNow(d.Key); }
            all.RemoveAll(g => g.destroyed);
            scripts.RemoveAll(m => m.destroyed);
            Input.EndFrame();
            inFrame = false;
            if (nextLevel != null) Load();
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static void Wait(double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            do { Frame(); System.Threading.Thread.Sleep((int)(FrameTime * 1000)); } while (clock.Elapsed.TotalSeconds < seconds);
        }

        public static void Reset()
        {
            foreach (var go in Objects().Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            all.Clear(); scripts.Clear(); routines.Clear(); doomed.Clear(); scenes.Clear(); sceneNames.Clear(); Errors.Clear();
            nextLevel = null; inFrame = false; QuitRequested = false;
            Time.time = Time.deltaTime = Time.levelStart = 0; Time.frameCount = 0;
            Application.loadedLevelName = null; Application.loadedLevel = -1;
            Input.Reset();
        }

        public static IEnumerable<GameObject> Objects() { return all.Where(g => !g.destroyed); }

        static void Pass(string message)
        {
            foreach (var m in scripts.ToArray()) if (m.live && m.started) Call(m, message);
        }

        internal static void Quit()
        {
            foreach (var m in scripts.ToArray()) if (m.live) Call(m, "OnApplicationQuit");
            QuitRequested = true;
        }

        internal static void Add(GameObject go, Transform t)
        {
            t.go = go;
            go.components.Add(t);
            all.Add(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in r.types)
                    if (go.GetComponent(t) == null) go.AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour m) scripts.Add(m);
            Refresh(c);
            return c;
        }

        static void Hold(Action build)
        {
            int first = all.Count;
            holding++;
            try { build(); }
            finally { holding--; }
            foreach (var go in all.Skip(first).ToArray()) Refresh(go);
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Refresh(Component c)
        {
            var b = c as Behaviour;
            if (holding > 0 || b == null || b.destroyed) return;
            bool active = b.go.activeInHierarchy;
            var m = b as MonoBehaviour;
            if (m != null && active && !m.awoken)
            {
                m.awoken = true;
                Call(m, "Awake");
                if (m.destroyed) return;
            }
            if (active && b.enabled != b.live || !active && b.live)
            {
                b.live = !b.live;
                if (m != null) Call(m, b.live ? "OnEnable" : "OnDisable");
            }
            if (m != null && !active) StopCoroutines(m);
        }

        static MethodInfo Method(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out var found)) return found;
            for (var t = type; found == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(mi => mi.Name == name && mi.GetParameters().Length <= (withArg ? 1 : 0))
                    .OrderByDescending(mi => mi.GetParameters().Length).FirstOrDefault();
            return methods[(type, name, withArg)] = found;
        }

        static object Call(Component target, string name, object arg = null, bool withArg = false)
        {
            var mi = Method(target.GetType(), name, withArg);
            if (mi == null) return null;
            try { return mi.Invoke(target, mi.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }

        internal static bool Message(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (var c in go.components.OfType<MonoBehaviour>().ToArray())
                if (Method(c.GetType(), name, true) != null) { any = true; Call(c, name, value, true); }
            return any;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            routines.Add(c);
            c.Step();
            return c;
        }

        static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in routines) if (c.owner == owner) c.done = true;
        }

        internal static void DestroyLater(Object obj, float t)
        {
            doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.Skip(1).Reverse().ToArray()) DestroyNow(c);
                go.transform.parent?.children.Remove(go.transform);
                go.transform.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                var b = c as Behaviour;
                var m = c as MonoBehaviour;
                if (b != null && b.live) { b.live = false; if (m != null) Call(m, "OnDisable"); }
                if (m != null) { StopCoroutines(m); if (m.awoken) Call(m, "OnDestroy"); }
                c.go.components.Remove(c);
            }
            obj.destroyed = true;
        }

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = null;
            Hold(() =>
            {
                root = CopyTree(source, map, pairs);
                foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
                root.name = source.name + "(Clone)";
                root.transform.position = position ?? source.transform.position;
                root.transform.rotation = rotation ?? source.transform.rotation;
            });
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            go.SetActive(source.activeSelf);
            map[source] = go;
            var t = go.transform;
            map[source.transform] = t;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                go.components.Add(copy);
                if (copy is MonoBehaviour m) scripts.Add(m);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, map, pairs).transform.SetParent(t, false);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (engine ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType))
                        f.SetValue(to, Remap(f.GetValue(from), map));
            }
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsValueType && t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsInterface;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
            if (v is Array a)
            {
                var n = (Array)a.Clone();
                if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) n.Add(Remap(e, map));
                return n;
            }
            return v;
        }
    }
}
