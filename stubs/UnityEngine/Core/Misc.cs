// Stand-in for the Unity engine: small enums, SystemInfo, Screen, FormerlySerializedAs, Scene, FloatComparer, MonoPInvokeCallback
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Alpha0 = 48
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
        public static CopyTextureSupport copyTextureSupport
        {
            get { return CopyTextureSupport.None; }
        }
    }

    public static class Screen
    {
        public static int width { get; } = 1280;

        public static int height { get; } = 720;
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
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
