// Stand-in for the engine's player loop (not an engine type): lifecycle messages, the frame step, Invoke timers and Destroy at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives scene objects frame by frame. GameObject and the component classes report creation,
    /// activation, enabling and destruction here, and the engine turns these into Awake, OnEnable,
    /// OnDisable and OnDestroy calls, tracking each behaviour so that every message fires once per
    /// change. Step advances Time, runs Start for behaviours that are awake and enabled, then the
    /// update messages, Invoke timers and coroutines. Last, it destroys whatever Destroy queued
    /// once that object's time has come. Reset clears all of this state between tests.
    /// </summary>
    public static class Engine
    {
        internal sealed class InvokeTimer
        {
            public readonly string Method;
            public float Due;
            public readonly float Repeat;
            public InvokeTimer(string method, float due, float repeat) { Method = method; Due = due; Repeat = repeat; }
        }

        sealed class LifeState { public bool Awoken, Started, Enabled; }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly Dictionary<MonoBehaviour, LifeState> s_State = new Dictionary<MonoBehaviour, LifeState>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>Every exception that a script raised inside a message, coroutine or timer, as the engine logs them.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>The seconds that one frame step advances Time by.</summary>
        public static float FrameSeconds = 1f / 60f;
        public static bool QuitRequested { get; internal set; }

        internal static IEnumerable<GameObject> GameObjects { get { return s_Objects.Where(g => !g.m_Destroyed).ToArray(); } }

        internal static void Register(GameObject go) { s_Objects.Add(go); }

        static LifeState State(MonoBehaviour b)
        {
            LifeState s;
            if (!s_State.TryGetValue(b, out s)) s_State[b] = s = new LifeState();
            return s;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> cache;
            if (!s_Methods.TryGetValue(type, out cache)) s_Methods[type] = cache = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (cache.TryGetValue(name, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            cache[name] = m;
            return m;
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>Calls a message such as Awake or Update on a behaviour, logging what it throws.</summary>
        internal static void Send(Component c, string message)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, null);
                if (result is System.Collections.IEnumerator && message == "Start") ((MonoBehaviour)c).StartCoroutine((System.Collections.IEnumerator)result);
            }
            catch (Exception e) { Report(e); }
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && c.gameObject.activeInHierarchy) Activate(b);
        }

        static void Activate(MonoBehaviour b)
        {
            LifeState s = State(b);
            if (!s.Awoken) { s.Awoken = true; Send(b, "Awake"); }
            if (b.m_Enabled && !s.Enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy) { s.Enabled = true; Send(b, "OnEnable"); }
        }

        static void Deactivate(MonoBehaviour b)
        {
            LifeState s = State(b);
            if (s.Enabled) { s.Enabled = false; Send(b, "OnDisable"); }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (active && b.gameObject.activeInHierarchy) Activate(b);
                if (!active)
                {
                    Deactivate(b);
                    b.StopAllCoroutines();
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour, bool enabled)
        {
            MonoBehaviour b = behaviour as MonoBehaviour;
            if (b == null) return;
            if (enabled) Activate(b); else Deactivate(b);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyGameObject(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
            go.m_Destroyed = true;
            go.transform.m_Destroyed = true;
            if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
            s_Objects.Remove(go);
        }

        internal static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                Deactivate(b);
                b.StopAllCoroutines();
                b.m_Invokes.Clear();
                if (State(b).Awoken) Send(b, "OnDestroy");
                s_State.Remove(b);
            }
            c.m_Destroyed = true;
            c.gameObject.m_Components.Remove(c);
        }

        internal static void CallMessage(Component c, string methodName, object value)
        {
            MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (Exception e) { Report(e); }
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null && !b.m_Destroyed) yield return b;
                }
            }
        }

        /// <summary>Runs one frame: a pending scene load, Start, FixedUpdate (once), Update, Invoke timers, coroutines, animations, LateUpdate, the network clients' messages, the end of the frame and Destroy.</summary>
        public static void Step()
        {
            // Time moves by the fixed FrameSeconds on each step, however long the step took,
            // whereas the player's frame time follows the clock.
            Time.Advance(FrameSeconds);
            SceneManagement.SceneManager.LoadPending();
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                LifeState s = State(b);
                if (b.m_Enabled && s.Awoken && !s.Started) { s.Started = true; Send(b, "Start"); }
            }
            // FixedUpdate runs exactly once per step here, while the player runs it as many times
            // as fixed timesteps have passed, which can be zero or several in one frame.
            foreach (MonoBehaviour b in LiveBehaviours()) if (b.m_Enabled && State(b).Started) Send(b, "FixedUpdate");
            foreach (MonoBehaviour b in LiveBehaviours()) if (b.m_Enabled && State(b).Started) Send(b, "Update");
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                foreach (InvokeTimer t in b.m_Invokes.ToArray())
                {
                    if (t.Due > Time.time) continue;
                    if (t.Repeat >= 0f) t.Due += Math.Max(t.Repeat, FrameSeconds); else b.m_Invokes.Remove(t);
                    MethodInfo m = FindMethod(b.GetType(), t.Method);
                    if (m == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + t.Method + " couldn't be called."); continue; }
                    try { m.Invoke(b, null); } catch (Exception e) { Report(e); }
                }
                foreach (Coroutine c in b.m_Coroutines.ToArray()) c.Resume(false);
            }
            Animation.AdvanceAll();
            foreach (MonoBehaviour b in LiveBehaviours()) if (b.m_Enabled && State(b).Started) Send(b, "LateUpdate");
            Networking.NetworkClient.UpdateClients();
            foreach (MonoBehaviour b in LiveBehaviours()) foreach (Coroutine c in b.m_Coroutines.ToArray()) c.Resume(true);
            foreach (KeyValuePair<Object, float> d in s_DestroyQueue.ToArray())
            {
                if (d.Value > Time.time) continue;
                s_DestroyQueue.Remove(d);
                if (d.Key) d.Key.DestroyNow();
            }
        }

        /// <summary>Runs frames until Application.Quit, or until maxFrames have run (0: no limit).</summary>
        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (!QuitRequested && (maxFrames <= 0 || frames < maxFrames)) { Step(); frames++; }
            return frames;
        }

        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (MonoBehaviour b in LiveBehaviours()) Send(b, "OnApplicationQuit");
        }

        /// <summary>Destroys every object and clears the frame state, so that a test starts afresh.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray()) if (go.transform.m_Parent == null) go.DestroyNow();
            s_Objects.Clear();
            s_State.Clear();
            s_DestroyQueue.Clear();
            Exceptions.Clear();
            QuitRequested = false;
            SceneManagement.SceneManager.ResetScenes();
        }
    }
}
