// Stand-in for the engine's player loop and scene loading: the stand-in's own API that the Player and the tests drive.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float DefaultFrameStep = 1f / 30f;

        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static List<MonoBehaviour> s_deferred = new List<MonoBehaviour>();
        static string s_pendingScene;
        static bool s_inFrame;
        internal static bool s_building;

        // Set by the player: gives a behaviour of a scene or a placeholder the values its scene or
        // prefab file would hold, once its fields are filled.
        public static Action<MonoBehaviour> SceneValues;

        // Set by the player: components the game adds to its objects itself, which no scene or prefab
        // holds (a placeholder does not make one when asked for it).
        public static readonly HashSet<Type> AddedByGame = new HashSet<Type>();

        // Seconds each frame advances Time by (Time.deltaTime).
        public static float FrameStep = DefaultFrameStep;

        // Set by Application.Quit().
        public static bool QuitRequested { get; internal set; }

        // Frames run since the start or the last Reset.
        public static int FrameCount { get; private set; }

        // Exceptions thrown by game code that the loop caught and logged, as the engine does.
        public static int ExceptionCount { get; private set; }

        // The scene last built.
        public static string CurrentScene { get; private set; }

        public static void RegisterScene(string name, Action build)
        {
            s_scenes[name] = build;
        }

        // Outside a frame the scene is built at once; inside one, at the end of the frame.
        public static void LoadScene(string name)
        {
            if (s_inFrame) { s_pendingScene = name; return; }
            DoLoadScene(name);
        }

        internal static void RequestScene(string name)
        {
            s_pendingScene = name;
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        // Runs frames until done() answers true (checked before each frame); false if maxFrames ran first.
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame();
            }
            return done();
        }

        public static void RunFrame()
        {
            s_inFrame = true;
            try
            {
                FrameCount++;
                // Time moves on by the fixed FrameStep each frame, not by real elapsed time as in
                // Unity.
                Time.s_deltaTime = FrameStep;
                Time.s_time += FrameStep;

                int n = s_behaviours.Count;
                for (int i = 0; i < n; i++)
                {
                    MonoBehaviour b = s_behaviours[i];
                    if (!b.m_destroyed && b.m_enabledState && !b.m_started)
                    {
                        b.m_started = true;
                        Call(b, Magic.Start);
                    }
                }
                n = s_behaviours.Count;
                for (int i = 0; i < n; i++)
                {
                    MonoBehaviour b = s_behaviours[i];
                    if (!b.m_destroyed && b.m_enabledState && b.m_started) Call(b, Magic.Update);
                }
                Coroutine.ResumeAfterUpdate();
                for (int i = 0; i < n; i++)
                {
                    MonoBehaviour b = s_behaviours[i];
                    if (!b.m_destroyed && b.m_enabledState && b.m_started) Call(b, Magic.LateUpdate);
                }
                RunOnGUI(n);
                Coroutine.ResumeEndOfFrame();
                ProcessDestroyQueue();
                if (s_pendingScene != null)
                {
                    string scene = s_pendingScene;
                    s_pendingScene = null;
                    DoLoadScene(scene);
                }
                s_gameObjects.RemoveAll(g => g.m_destroyed);
                s_behaviours.RemoveAll(b => b.m_destroyed);
                Input.EndFrame();
            }
            finally
            {
                s_inFrame = false;
            }
        }

        /// <summary>
        /// Only a ScrollWheel event, when the axis is non-zero, and a Repaint event are sent here.
        /// Unity also sends a Layout event ahead of each event, and sends key and mouse events to
        /// OnGUI.
        /// </summary>
        static void RunOnGUI(int n)
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0f) RunOnGUI(n, new Event(EventType.ScrollWheel, new Vector2(0f, -scroll)));
            RunOnGUI(n, new Event(EventType.Repaint, new Vector2(0f, 0f)));
            Event.s_current = null;
        }

        static void RunOnGUI(int n, Event e)
        {
            Event.s_current = e;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = s_behaviours[i];
                if (!b.m_destroyed && b.m_enabledState && b.m_started) Call(b, Magic.OnGUI);
            }
        }

        // Destroys every object, forgets pending work, and puts time, input, quit and screen back to the start.
        // Registered scene builders and the folders set on Application are kept.
        public static void Reset()
        {
            s_building = false;
            s_deferred.Clear();
            s_pendingScene = null;
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed && (object)go.m_transform.m_parent == null) DestroyGameObject(go);
            }
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed) DestroyGameObject(go);
            }
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_destroyQueue.Clear();
            Coroutine.Clear();
            Resources.Clear();
            PlayerPrefs.Forget();
            Input.Reset();
            Screen.Reset();
            FrameStep = DefaultFrameStep;
            Time.s_time = 0f;
            Time.s_deltaTime = DefaultFrameStep;
            FrameCount = 0;
            ExceptionCount = 0;
            QuitRequested = false;
            CurrentScene = null;
            Application.runInBackground = false;
        }

        static void DoLoadScene(string name)
        {
            Action build;
            if (!s_scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            ProcessDestroyQueue();
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || go.m_isAsset || (object)go.m_transform.m_parent != null || go.m_dontDestroyOnLoad) continue;
                DestroyGameObject(go);
            }
            ProcessDestroyQueue();
            CurrentScene = name;
            s_building = true;
            s_deferred = new List<MonoBehaviour>();
            try
            {
                build();
            }
            catch (Exception e)
            {
                LogCaught(e);
            }
            finally
            {
                s_building = false;
            }
            // As when a scene is read: every object is there and wired before the first Awake.
            List<MonoBehaviour> built = s_deferred;
            s_deferred = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in built)
            {
                if (!b.m_destroyed && b.m_fill) Placeholders.Fill(b);
            }
            foreach (MonoBehaviour b in built) Activate(b);
        }

        internal static void RegisterGameObject(GameObject go)
        {
            s_gameObjects.Add(go);
        }

        internal static void RegisterBehaviour(MonoBehaviour b)
        {
            s_behaviours.Add(b);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed) yield return go;
            }
        }

        // Awake (the first time) and OnEnable, for a behaviour on an object that is active in the hierarchy.
        internal static void Activate(MonoBehaviour b)
        {
            if (s_building)
            {
                s_deferred.Add(b);
                return;
            }
            if (b.m_destroyed || !b.m_gameObject.m_activeCached) return;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                if (b.m_fill) Placeholders.Fill(b);
                Call(b, Magic.Awake);
                if (b.m_destroyed || !b.m_gameObject.m_activeCached) return;
            }
            if (b.m_enabled && !b.m_enabledState)
            {
                b.m_enabledState = true;
                Call(b, Magic.OnEnable);
            }
        }

        static void Deactivate(MonoBehaviour b)
        {
            if (!b.m_enabledState) return;
            b.m_enabledState = false;
            Call(b, Magic.OnDisable);
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (b.m_destroyed || !b.m_awoken || !b.m_gameObject.m_activeCached) return;
            if (b.m_enabled) Activate(b);
            else Deactivate(b);
        }

        // Sends OnEnable/OnDisable (and Awake) where activeInHierarchy changed under go.
        internal static void RefreshActive(GameObject go)
        {
            if (go.m_destroyed) return;
            bool now = go.activeInHierarchy;
            if (now != go.m_activeCached)
            {
                go.m_activeCached = now;
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if ((object)b == null || b.m_destroyed) continue;
                    if (now)
                    {
                        Activate(b);
                    }
                    else
                    {
                        Deactivate(b);
                        Coroutine.StopAll(b);
                    }
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                RefreshActive(child.m_gameObject);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            s_destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            while (s_destroyQueue.Count > 0)
            {
                Object[] queued = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in queued) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_destroyed) return;
            GameObject go = o as GameObject;
            if ((object)go != null) { DestroyGameObject(go); return; }
            if (o is Transform)
            {
                o.m_destroyQueued = false;
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Component component = o as Component;
            if ((object)component != null)
            {
                MonoBehaviour b = component as MonoBehaviour;
                if ((object)b != null)
                {
                    Deactivate(b);
                    Coroutine.StopAll(b);
                    if (b.m_awoken) Call(b, Magic.OnDestroy);
                }
                component.m_gameObject.m_components.Remove(component);
                component.m_destroyed = true;
                return;
            }
            o.m_destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_transform.m_children) Collect(child.m_gameObject, into);
        }

        static void DestroyGameObject(GameObject root)
        {
            if (root.m_destroyed) return;
            List<GameObject> all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if ((object)b == null || b.m_destroyed) continue;
                    Deactivate(b);
                    Coroutine.StopAll(b);
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if ((object)b != null && !b.m_destroyed && b.m_awoken) Call(b, Magic.OnDestroy);
                }
            }
            Transform parent = root.m_transform.m_parent;
            if ((object)parent != null) parent.m_children.Remove(root.m_transform);
            foreach (GameObject go in all)
            {
                go.m_destroyed = true;
                go.m_activeCached = false;
                foreach (Component c in go.m_components) c.m_destroyed = true;
            }
        }

        internal static void Call(MonoBehaviour b, int which)
        {
            MethodInfo method = Magic.Get(b.GetType(), which);
            if (method == null) return;
            try
            {
                object result = method.Invoke(b, null);
                System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
                if (routine != null && which == Magic.Start) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                LogCaught(e.InnerException ?? e);
            }
        }

        internal static void LogCaught(Exception e)
        {
            ExceptionCount++;
            Debug.WriteException(e);
        }
    }

    // The message methods the engine calls by name, private ones too.
    static class Magic
    {
        /// <summary>
        /// There is no FixedUpdate, OnApplicationQuit or physics message in this list, so such
        /// methods are never called in this stub, unlike in Unity.
        /// </summary>
        public const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6, OnGUI = 7;
        static readonly string[] s_names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnGUI" };
        static readonly Dictionary<Type, MethodInfo[]> s_cache = new Dictionary<Type, MethodInfo[]>();

        public static MethodInfo Get(Type type, int which)
        {
            MethodInfo[] methods;
            if (!s_cache.TryGetValue(type, out methods))
            {
                methods = new MethodInfo[s_names.Length];
                for (int i = 0; i < s_names.Length; i++) methods[i] = Find(type, s_names[i]);
                s_cache[type] = methods;
            }
            return methods[which];
        }

        static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                // Only methods that take no parameters are found, and the search stops below
                // MonoBehaviour, so a message method declared with parameters is never called.
                MethodInfo m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }
}
