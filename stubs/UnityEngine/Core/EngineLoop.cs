// Stand-in for the Unity engine: the frame loop (messages, coroutines, destroys, time)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal enum Phase
        {
            Start,
            Update,
            EndOfFrame
        }

        enum Msg
        {
            Awake,
            OnEnable,
            Start,
            Update,
            LateUpdate,
            OnDisable,
            OnDestroy,
            OnApplicationQuit,
            OnRectTransformDimensionsChange,
            OnTransformChildrenChanged
        }

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();
        static double s_lastFrame = -1;

        public static bool quitting { get; private set; }

        public static void Configure(string root)
        {
            Application.dataPath = Path.Combine(root, "Data");
            Application.streamingAssetsPath = Path.Combine(root, "StreamingAssets");
            Application.persistentDataPath = Path.Combine(root, "Persistent");
            Application.temporaryCachePath = Path.Combine(root, "Temp");
            Directory.CreateDirectory(Application.dataPath);
            Directory.CreateDirectory(Application.streamingAssetsPath);
            Directory.CreateDirectory(Application.persistentDataPath);
            Directory.CreateDirectory(Application.temporaryCachePath);
        }

        /// <summary>
        /// Runs one frame in Unity's order: Start, Update, coroutines, LateUpdate, canvas rebuild,
        /// end-of-frame coroutines, then timed destroys. No FixedUpdate message is ever sent and no
        /// physics or rendering is done.
        /// </summary>
        public static void Frame()
        {
            double now = Time.s_clock.Elapsed.TotalSeconds;
            float unscaled = s_lastFrame < 0 ? 1f / FrameRate() : (float)(now - s_lastFrame);
            s_lastFrame = now;
            Time.frameCount++;
            Time.unscaledDeltaTime = unscaled;
            Time.unscaledTime = (float)now;
            Time.deltaTime = Math.Min(unscaled, 1f / 3f) * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var m in s_behaviours.ToArray())
                if (m.m_enableCalled && !m.m_started)
                {
                    m.m_started = true;
                    if (Call(m, Msg.Start) is IEnumerator routine)
                        m.StartCoroutine(routine);
                }
            foreach (var m in s_behaviours.ToArray())
                if (m.m_enableCalled && m.m_started)
                    Call(m, Msg.Update);
            Step(Phase.Update);
            foreach (var m in s_behaviours.ToArray())
                if (m.m_enableCalled && m.m_started)
                    Call(m, Msg.LateUpdate);
            UI.CanvasUpdateRegistry.PerformUpdate();
            Step(Phase.EndOfFrame);
            foreach (var d in s_destroys.ToArray())
                if (d.Value <= Time.time)
                {
                    s_destroys.Remove(d);
                    Guard(() => Object.DestroyImmediate(d.Key));
                }
        }

        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (!quitting && (maxFrames <= 0 || frames < maxFrames))
            {
                double start = Time.s_clock.Elapsed.TotalSeconds;
                Frame();
                frames++;
                double wait = 1.0 / FrameRate() - (Time.s_clock.Elapsed.TotalSeconds - start);
                if (wait > 0 && !quitting)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            return frames;
        }

        /// <summary>
        /// A targetFrameRate of zero or below gives 60 frames per second here, whereas Unity's
        /// default of -1 on desktop runs as fast as the platform allows.
        /// </summary>
        static int FrameRate()
        {
            return Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
        }

        internal static void Quit()
        {
            if (quitting)
                return;
            quitting = true;
            foreach (var m in s_behaviours.ToArray())
                Call(m, Msg.OnApplicationQuit);
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void Step(Phase phase)
        {
            foreach (var co in s_coroutines.ToArray())
                co.Step(phase);
            s_coroutines.RemoveAll(c => c.m_done);
        }

        static MethodInfo[] Messages(Type type)
        {
            if (s_messages.TryGetValue(type, out var found))
                return found;
            var names = Enum.GetNames(typeof(Msg));
            found = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
                    found[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_messages[type] = found;
            return found;
        }

        static object Call(MonoBehaviour m, Msg msg)
        {
            var mi = Messages(m.GetType())[(int)msg];
            if (mi == null)
                return null;
            try
            {
                return mi.Invoke(m, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            s_objects.Remove(go);
        }

        internal static IEnumerable<Object> AllObjects(Type type)
        {
            foreach (var go in s_objects.ToArray())
            {
                if (go.m_destroyed || !go.m_activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                else
                    foreach (var c in go.m_components.ToArray())
                        if (type.IsInstanceOfType(c))
                            yield return c;
            }
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour m && !m.m_awoken)
            {
                m.m_awoken = true;
                s_behaviours.Add(m);
                Call(m, Msg.Awake);
            }
        }

        internal static void Refresh(Behaviour b)
        {
            if (!(b is MonoBehaviour m))
                return;
            bool want = m.m_awoken && !m.m_destroyed && m.m_enabled && m.m_gameObject.m_activeInHierarchy;
            if (want == m.m_enableCalled)
                return;
            m.m_enableCalled = want;
            Call(m, want ? Msg.OnEnable : Msg.OnDisable);
            if (!want && !m.m_gameObject.m_activeInHierarchy)
                m.StopAllCoroutines();
        }

        internal static void DimensionsChanged(GameObject go)
        {
            Send(go, Msg.OnRectTransformDimensionsChange);
        }

        internal static void ChildrenChanged(GameObject go)
        {
            Send(go, Msg.OnTransformChildrenChanged);
        }

        static void Send(GameObject go, Msg msg)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour m && m.m_enableCalled)
                    Call(m, msg);
        }

        internal static void Retire(Component c)
        {
            if (!(c is MonoBehaviour m))
                return;
            if (m.m_enableCalled)
            {
                m.m_enableCalled = false;
                Call(m, Msg.OnDisable);
            }
            if (m.m_awoken)
                Call(m, Msg.OnDestroy);
            m.StopAllCoroutines();
            s_behaviours.Remove(m);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void AddCoroutine(Coroutine co)
        {
            s_coroutines.Add(co);
        }
    }
}
