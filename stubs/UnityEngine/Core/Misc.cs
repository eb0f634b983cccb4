// Stand-in for the Unity engine: small enums, SystemInfo, Screen, FormerlySerializedAs, Scene and SceneManager, FloatComparer, MonoPInvokeCallback
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        D = 100,
        S = 115,
        W = 119
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum CopyTextureSupport
    {
        None = 0
    }

    public static class SystemInfo
    {
        public static float batteryLevel
        {
            get { return -1f; }
        }

        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }

        public static bool supportsInstancing
        {
            get { return true; }
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }

        public static CopyTextureSupport copyTextureSupport
        {
            get { return CopyTextureSupport.None; }
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height }; }
        }

        /// <summary>
        /// Takes effect at once and ignores fullscreen, whereas Unity switches resolution only
        /// after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        internal string m_Path;

        public static bool operator ==(Scene a, Scene b) { return a.m_Path == b.m_Path && a.name == b.name; }
        public static bool operator !=(Scene a, Scene b) { return !(a == b); }
        public override bool Equals(object other) { return other is Scene s && this == s; }
        public override int GetHashCode() { return (m_Path ?? name ?? "").GetHashCode(); }

        public bool isLoaded
        {
            get { return m_Path != null && SceneManager.s_Loaded.Contains(m_Path); }
        }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        internal static readonly List<string> s_Loaded = new List<string>();

        static Scene Make(string path)
        {
            return new Scene { name = System.IO.Path.GetFileNameWithoutExtension(path), m_Path = path };
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                s_Loaded.Clear();
            if (!s_Loaded.Contains(sceneName))
                s_Loaded.Add(sceneName);
            // The operation is done before it is returned and no scene content is created; only
            // the name is recorded as loaded, while Unity loads over later frames.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            // Any path yields a named scene here, loaded or not, whereas Unity returns an invalid
            // Scene for a path that is not loaded.
            return Make(scenePath);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            s_Loaded.Remove(scene.m_Path);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}

namespace UnityEngine.Assertions.Comparers
{
    public class FloatComparer : IEqualityComparer<float>
    {
        public const float kEpsilon = 0.00001f;

        public bool Equals(float a, float b)
        {
            return Math.Abs(a - b) <= kEpsilon;
        }

        public int GetHashCode(float obj)
        {
            return obj.GetHashCode();
        }
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
