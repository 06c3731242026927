// Stand-in for Unity's player loop: MonoBehaviour messages in Unity's order, coroutines, Destroy at frame end,
// scene loads through builders that the host registers. Engine is the host's side of it (not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// isDone is true at once in this stub, unlike Unity, where it turns true only when the load or
    /// other operation has finished; a coroutine that yields it resumes on the next frame.
    /// </summary>
    public class AsyncOperation : YieldInstruction { public bool isDone { get { return true; } } }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int resumeFrame;
        internal float resumeTime;
        internal bool done, atEndOfFrame;
    }

    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> buildOrder = new List<string>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool loading;
        static string pendingScene;
        internal static string activeScene = "";
        /// <summary>The program has quit: OnApplicationQuit was sent and no frame runs any more.</summary>
        public static bool HasQuit { get; private set; }
        public static int FrameCount { get; private set; }

        /// <summary>Registers the builder of a scene: what its scene file would hold (null: not built yet).
        /// The order of registration gives the build indexes.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (build != null) builders[name] = build;
            if (!buildOrder.Contains(name)) buildOrder.Add(name);
        }

        /// <summary>Every live object, in creation order.</summary>
        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => o); } }

        /// <summary>Every scene load that was asked for, in order (the host's log of the flow).</summary>
        public static readonly List<string> LoadedScenes = new List<string>();

        /// <summary>Makes an object a prefab: it takes no part in the scene, and Instantiate gives active copies.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.prefab = true;
            return go;
        }

        /// <summary>Drops every object and all engine state, as a fresh start of the program.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) Kill(go, false);
            objects.Clear(); destroyQueue.Clear(); routines.Clear(); LoadedScenes.Clear();
            pendingScene = null; activeScene = ""; FrameCount = 0; HasQuit = false;
            Time.Reset(); Input.Clear(); AssetBundle.UnloadAll();
        }

        /// <summary>Loads a scene at once (null: build index 0), as the program's start or the editor's Play button does.</summary>
        public static void Start(string scene)
        {
            SceneManagement.SceneManager.LoadScene(scene ?? SceneName(0));
            LoadPending();
            Broadcast("OnApplicationFocus", true);
        }

        /// <summary>Ends the program, once: OnApplicationQuit, then the frame loop stops.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            Broadcast("OnApplicationQuit");
        }

        internal static void RequestLoad(string scene)
        {
            Debug.Log("[scene] load " + scene);
            LoadedScenes.Add(scene);
            pendingScene = scene;
        }

        internal static string SceneName(int index)
        {
            if (index < 0 || index >= buildOrder.Count) throw new ArgumentException("no scene at build index " + index);
            return buildOrder[index];
        }

        static void LoadPending()
        {
            var scene = pendingScene;
            pendingScene = null;
            if (!builders.TryGetValue(scene, out var build))
                throw new InvalidOperationException("Scene '" + scene + "' has no builder: it is not in this build");
            foreach (var go in objects.ToArray())
                if (go && (object)go.transform.parent == null && !go.dontDestroy) Kill(go, true);
            objects.RemoveAll(o => o.destroyed);
            activeScene = scene;
            var before = new HashSet<GameObject>(objects);
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (var go in objects.ToArray())
                if (!before.Contains(go) && (object)go.transform.parent == null && go.activeInHierarchy) Awaken(go);
        }

        /// <summary>Runs one frame: Start, Update, coroutines, end of frame, Destroy, scene load.</summary>
        public static void Frame()
        {
            if (HasQuit) return;
            FrameCount++;
            Time.Advance();
            foreach (var mb in Behaviours().ToArray())
                if (!mb.started && Live(mb))
                {
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator e) StartRoutine(mb, e);
                }
            // No FixedUpdate or LateUpdate is sent in this frame loop, unlike Unity, which sends
            // LateUpdate after every Update and FixedUpdate on its fixed timestep.
            foreach (var mb in Behaviours().ToArray())
                if (mb.started && Live(mb)) Send(mb, "Update");
            foreach (var r in routines.ToArray())
                if (!r.done && !r.atEndOfFrame && Ready(r)) Step(r);
            foreach (var r in routines.ToArray())
                if (!r.done && r.atEndOfFrame) { r.atEndOfFrame = false; Step(r); }
            routines.RemoveAll(r => r.done);
            foreach (var o in destroyQueue.ToArray()) Kill(o, true);
            destroyQueue.Clear();
            objects.RemoveAll(o => o.destroyed);
            Input.EndFrame();
            if (pendingScene != null) LoadPending();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (var go in objects)
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is MonoBehaviour mb) yield return mb;
        }

        static bool Live(MonoBehaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) AwakeComponent(c);
            foreach (var child in go.transform.children.ToArray()) Awaken(child.gameObject);
        }

        internal static void AwakeComponent(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awakened) { mb.awakened = true; Send(mb, "Awake"); }
            if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (var r in routines)
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) r.done = true;
        }

        public static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in Behaviours().ToArray()) Send(mb, message, args);
        }

        internal static object Send(Component target, string message, params object[] args)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[(type, message)] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        static void Kill(Object o, bool notify)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) Kill(child.gameObject, notify);
                foreach (var c in go.components.ToArray()) Kill(c, notify);
                go.transform.parent = null;
                go.destroyed = true;
                go.transform.destroyed = true;
                return;
            }
            if (o is Component comp)
            {
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                foreach (var r in routines) if (r.owner == (object)comp) r.done = true;
                // Only OnDestroy is sent here; Unity first sends OnDisable to a behaviour that was
                // enabled on an active object.
                if (notify && comp is MonoBehaviour mb && mb.awakened) Send(mb, "OnDestroy");
                return;
            }
            o.destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Coroutine { owner = owner };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r;
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            foreach (var r in routines) if (r.owner == (object)owner) r.done = true;
        }

        static bool Ready(Coroutine r)
        {
            switch (r.wait)
            {
                case Coroutine inner: return inner.done;
                case WWW www: return www.isDone;
                case WaitForSeconds _: return Time.time >= r.resumeTime;
                default: return FrameCount >= r.resumeFrame;
            }
        }

        static void Step(Coroutine r)
        {
            while (!r.done)
            {
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) { r.done = true; return; }
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); r.done = true; return; }
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) r.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.wait = y;
                r.resumeFrame = FrameCount + 1;
                if (y is WaitForSeconds s) r.resumeTime = Time.time + s.seconds;
                if (y is WaitForEndOfFrame) r.atEndOfFrame = true;
                return;
            }
        }

        // ---- Instantiate: copies a hierarchy, its components and their serialized fields ----

        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<object, object>();
            var copy = CloneTree(original, null, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src && !(src is Transform))
                    CopyFields(src, (Component)pair.Value, map);
            if (original.prefab) copy.activeSelfValue = true;
            // A copy made while a scene builder runs gets Awake and OnEnable only when LoadPending
            // awakens the new root objects after the build, unlike Unity's Instantiate, which
            // sends them before it returns.
            if (copy.activeInHierarchy && !loading) Awaken(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var loadingBefore = loading;
            loading = true;
            var copy = new GameObject(original.name) { activeSelfValue = original.activeSelfValue, layer = original.layer };
            map[original] = copy;
            map[original.transform] = copy.transform;
            var t = copy.transform;
            t.localPosition = original.transform.localPosition;
            t.localRotation = original.transform.localRotation;
            t.localScale = original.transform.localScale;
            ((RectTransform)t).sizeDelta = ((RectTransform)original.transform).sizeDelta;
            t.parent = parent;
            foreach (var c in original.components) map[c] = copy.AddComponent(c.GetType());
            loading = loadingBefore;
            foreach (var child in original.transform.children.ToArray()) CloneTree(child.gameObject, t, map);
            return copy;
        }

        static readonly object skip = new object();

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
            for (var type = src.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields declared in this stub's own assembly are copied even without
                    // SerializeField, which takes in the hidden fields behind their
                    // auto-properties, unlike Unity, which copies only public or SerializeField
                    // fields.
                    bool stub = type.Assembly == typeof(Engine).Assembly;
                    if (f.IsInitOnly || f.IsNotSerialized || !stub && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    var value = CopyValue(f.GetValue(src), map);
                    if (value != skip) f.SetValue(dst, value);
                }
        }

        // Copies what Unity serializes: plain values, object references (into the copy where they point inside it),
        // arrays and lists of those; other references stay as the new component made them.
        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : value;
            if (value is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            return skip;
        }
    }
}
