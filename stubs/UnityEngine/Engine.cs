// Stand-in for the Unity player loop (Unity engine): the registry of live objects, the order of
// Unity's messages, the frame loop the console host drives, and scene loading by builder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        public const string kDontDestroyScene = "DontDestroyOnLoad";
        public const float FixedDeltaTime = 1f / 60f;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<Tuple<Func<bool>, Action, int>> scheduled = new List<Tuple<Func<bool>, Action, int>>();
        static readonly List<Tuple<string, bool, AsyncOperation>> sceneQueue = new List<Tuple<string, bool, AsyncOperation>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        /// Scene builders by scene name: the host's code that creates each scene's root objects.
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static readonly List<string> LoadedScenes = new List<string>();

        public static string ActiveSceneName { get; set; } = "";
        internal static string CreationSceneName;
        static int placeholderDepth = -1;
        public static bool QuitRequested { get; internal set; }

        internal static void Register(GameObject go) { gameObjects.Add(go); }

        public static IEnumerable<GameObject> AllGameObjects() { return gameObjects.ToArray(); }

        public static IEnumerable<GameObject> RootGameObjects()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null) { yield return go; }
            }
        }

        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) { path = t.name + "/" + path; }
            return path;
        }

        internal static void SetScene(GameObject go, string scene)
        {
            go.sceneName = scene;
            foreach (Transform c in go.transform.children) { SetScene(c.gameObject, scene); }
        }

        // ---- messages -------------------------------------------------------------------------

        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            string key = type.FullName + ":" + name + ":" + argc;
            if (methodCache.TryGetValue(key, out MethodInfo found)) { return found; }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argc && !m.IsAbstract) { found = m; break; }
                }
            }
            methodCache[key] = found;
            return found;
        }

        /// Calls a Unity-style message method by name, at any access level; false when the target has none.
        public static bool SendMessageTo(object target, string method, params object[] args)
        {
            args = args ?? new object[] { null };
            MethodInfo m = FindMethod(target.GetType(), method, args.Length);
            if (m == null) { return false; }
            object result = Call(m, target, args);
            // In this stub, any message method that returns an IEnumerator is started as a
            // coroutine, Awake and Update included, whereas Unity runs only Start and certain
            // event messages, such as collision callbacks, as coroutines.
            if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) { mb.StartCoroutine(routine); }
            return true;
        }

        internal static object InvokeMethod(object target, string method, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), method, args.Length);
            if (m == null) { throw new MissingMethodException(target.GetType().Name, method); }
            return Call(m, target, args);
        }

        static object Call(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // ---- lifecycle ------------------------------------------------------------------------

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) { behaviours.Add(mb); }
            if (placeholderDepth >= 0) { Placeholders.Fill(c, ref placeholderDepth); }
            if (c.gameObject.activeInHierarchy) { Activate(c); }
        }

        internal static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transform;
            Transform t = go.CreateTransform(type);
            t.parentTransform = old.parentTransform;
            if (t.parentTransform != null) { t.parentTransform.children[t.parentTransform.children.IndexOf(old)] = t; }
            t.children.AddRange(old.children);
            foreach (Transform child in t.children) { child.parentTransform = t; }
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            old.destroyed = true;
            return t;
        }

        static void Activate(Component c)
        {
            if (c.destroyed) { return; }
            if (!c.awoken)
            {
                c.awoken = true;
                SendMessageTo(c, "Awake");
            }
            if (c is Behaviour b && b.isEnabled && !b.enabledCalled && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                SendMessageTo(b, "OnEnable");
                if (b is MonoBehaviour mb && !mb.started && !pendingStarts.Contains(mb)) { pendingStarts.Add(mb); }
            }
        }

        static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.enabledCalled)
            {
                b.enabledCalled = false;
                SendMessageTo(b, "OnDisable");
            }
            // This is also reached when enabled is set to false, through
            // OnBehaviourEnabledChanged, so disabling a behaviour stops its coroutines in this
            // stub; Unity keeps them running and stops them only when the object is deactivated or
            // the behaviour is destroyed.
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); }
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            if (go.destroyed || go.activeInHierarchy != active) { return; }
            foreach (Component c in go.components.ToArray())
            {
                if (active) { Activate(c); } else { Deactivate(c); }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.isActiveSelf) { OnHierarchyActiveChanged(child.gameObject, active); }
            }
        }

        internal static void RegisterTree(GameObject root)
        {
            gameObjects.Add(root);
            foreach (Component c in root.components)
            {
                if (c is MonoBehaviour mb) { behaviours.Add(mb); }
            }
            foreach (Transform child in root.transform.children) { RegisterTree(child.gameObject); }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            if (!b.awoken || !b.gameObject.activeInHierarchy) { return; }
            if (b.isEnabled) { Activate(b); } else { Deactivate(b); }
        }

        // ---- destroy --------------------------------------------------------------------------

        internal static void DestroyLater(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) { return; }
            switch (obj)
            {
                case GameObject go:
                    bool wasActive = go.activeInHierarchy;
                    // As in Unity, an object's own components get OnDestroy before its children's.
                    foreach (Component c in go.components.ToArray()) { DestroyComponent(c, wasActive); }
                    foreach (Transform child in go.transform.children.ToArray()) { DestroyNow(child.gameObject); }
                    go.destroyed = true;
                    go.transform.parentTransform?.children.Remove(go.transform);
                    gameObjects.Remove(go);
                    break;
                // Destroying a Transform here removes its whole GameObject, whereas Unity refuses
                // to destroy a Transform and logs an error.
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c, c.gameObject.activeInHierarchy);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    SendMessageTo(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) { return; }
            if (wasActive) { Deactivate(c); }
            if (c.awoken) { SendMessageTo(c, "OnDestroy"); }
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                behaviours.Remove(mb);
                pendingStarts.Remove(mb);
            }
        }

        // ---- awaits ---------------------------------------------------------------------------

        /// Runs the continuation on a later frame, once isReady() is true.
        public static void Schedule(Func<bool> isReady, Action continuation)
        {
            scheduled.Add(Tuple.Create(isReady, continuation, Time.frameCount));
        }

        /// Unity's main-thread context: what is posted to it runs in the frame loop, after coroutines.
        sealed class FrameSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Schedule(() => true, () => d(state)); }
            public override void Send(SendOrPostCallback d, object state) { d(state); }
        }

        public static void InstallSynchronizationContext()
        {
            SynchronizationContext.SetSynchronizationContext(new FrameSynchronizationContext());
        }

        static void RunScheduled()
        {
            foreach (var s in scheduled.ToArray())
            {
                if (s.Item3 < Time.frameCount && s.Item1())
                {
                    scheduled.Remove(s);
                    s.Item2();
                }
            }
        }

        // ---- scenes ---------------------------------------------------------------------------

        internal static AsyncOperation QueueSceneLoad(string name, bool additive)
        {
            var op = new AsyncOperation();
            sceneQueue.Add(Tuple.Create(name, additive, op));
            return op;
        }

        /// Loads a scene at once: without additive, every object outside DontDestroyOnLoad goes first.
        public static void LoadSceneNow(string name, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject go in RootGameObjects())
                {
                    if (go.sceneName != kDontDestroyScene) { DestroyNow(go); }
                }
                LoadedScenes.Clear();
                ActiveSceneName = name;
            }
            LoadedScenes.Add(name);
            string before = CreationSceneName;
            CreationSceneName = name;
            placeholderDepth = 0;
            try
            {
                if (SceneBuilders.TryGetValue(name, out Action build)) { build(); }
            }
            finally
            {
                placeholderDepth = -1;
                CreationSceneName = before;
            }
        }

        internal static AsyncOperation UnloadScene(string name)
        {
            var op = new AsyncOperation();
            foreach (GameObject go in RootGameObjects())
            {
                if (go.sceneName == name) { DestroyNow(go); }
            }
            LoadedScenes.Remove(name);
            // The objects are gone before this returns and the operation is already complete,
            // whereas Unity's asynchronous unload finishes over later frames.
            op.Complete();
            return op;
        }

        /// Adds a component whose data fill sets first: placeholders then go only to the serialized
        /// fields the data left null.
        internal static Component AddComponentFilled(GameObject go, Type type, Action<Component> fill)
        {
            int before = placeholderDepth;
            placeholderDepth = -1;
            Component c;
            try { c = go.AddComponent(type); }
            finally { placeholderDepth = before; }
            fill(c);
            if (placeholderDepth >= 0) { Placeholders.Fill(c, ref placeholderDepth); }
            return c;
        }

        /// Creates objects as a scene or prefab holds them: serialized fields get placeholders.
        public static T WithPlaceholders<T>(Func<T> create)
        {
            int before = placeholderDepth;
            placeholderDepth = Math.Max(0, before);
            try { return create(); }
            finally { placeholderDepth = before; }
        }

        // ---- the frame ------------------------------------------------------------------------

        static void ForEachBehaviour(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) { SendMessageTo(mb, message); }
            }
        }

        static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                MonoBehaviour mb = pendingStarts[0];
                pendingStarts.RemoveAt(0);
                if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) { continue; }
                mb.started = true;
                SendMessageTo(mb, "Start");
            }
        }

        /// Runs one frame: input, FixedUpdate and physics, Update, coroutines and awaits, LateUpdate,
        /// visibility messages, end of frame.
        public static void RunFrame()
        {
            // Each frame advances time by the fixed 1/60 s and runs exactly one FixedUpdate and
            // one physics step, whereas Unity's frame time varies and it runs as many fixed steps
            // per frame, zero or more, as the elapsed time calls for.
            Time.Advance(FixedDeltaTime);
            RunStarts();
            ForEachBehaviour("FixedUpdate");
            Physics2D.Step(Time.deltaTime);
            Coroutines.Run(Coroutines.Phase.Fixed);
            RunStarts();
            ForEachBehaviour("Update");
            Coroutines.Run(Coroutines.Phase.Update);
            RunScheduled();
            ForEachBehaviour("LateUpdate");
            Renderer.RenderFrame();
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            EndOfFrame();
            Input.EndFrame();
        }

        static void EndOfFrame()
        {
            // Objects queued by DestroyLater are removed here, after rendering and after the
            // end-of-frame coroutines, whereas Unity completes delayed destruction after the
            // Update loop and before rendering.
            foreach (var d in destroyQueue.ToArray())
            {
                if (d.Value <= Time.time + 1e-5f)
                {
                    destroyQueue.Remove(d);
                    DestroyNow(d.Key);
                }
            }
            while (sceneQueue.Count > 0)
            {
                var load = sceneQueue[0];
                sceneQueue.RemoveAt(0);
                LoadSceneNow(load.Item1, load.Item2);
                load.Item3.Complete();
            }
        }

        /// Sends OnApplicationQuit to every live behaviour, as Unity does before it stops.
        public static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed) { SendMessageTo(mb, "OnApplicationQuit"); }
            }
        }
    }
}
