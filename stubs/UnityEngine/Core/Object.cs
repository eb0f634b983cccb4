// Stand-in for the Unity engine: Object, the base of engine objects (null on destroy, Instantiate, Find)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        int m_id = System.Threading.Interlocked.Increment(ref s_nextId);
        internal bool m_destroyed;
        string m_name = "";

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_id;
        }

        public override int GetHashCode()
        {
            return m_id;
        }

        public override bool Equals(object other)
        {
            if (other == null)
                return m_destroyed;
            return other is Object o && this == o;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o)
        {
            return (object)o == null || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
                return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float delay)
        {
            if (!IsNull(obj))
                EngineLoop.ScheduleDestroy(obj, delay);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored in this stub, whereas Unity refuses to destroy an
            // asset unless it is true.
            if (!IsNull(obj))
                obj.DestroyNow();
        }

        /// <summary>
        /// Empty in this stub: nothing marks the target to survive a scene load, as Unity's version
        /// does.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in EngineLoop.AllObjects(typeof(T)))
                list.Add((T)o);
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays);
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                // For an object outside any GameObject this stub copies fields shallowly, so
                // reference-type fields stay shared with the original, whereas Unity copies
                // serialized data into new instances.
                var copy = (Object)original.MemberwiseCloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = go.CloneTree(map);
            root.name = go.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform))
                    CopyFields(c, (Component)pair.Value, map);
            if (parent != null)
                root.transform.SetParent(parent, worldPositionStays);
            root.RefreshActive();
            return original is GameObject ? root : map[original];
        }

        object MemberwiseCloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_destroyed = false;
            copy.m_id = System.Threading.Interlocked.Increment(ref s_nextId);
            return copy;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            var asm = typeof(Object).Assembly;
            for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (t.Assembly != asm && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    var v = f.GetValue(src);
                    if (v is Object o && map.TryGetValue(o, out var mapped))
                        v = mapped;
                    else if (v is Array arr)
                    {
                        var a = (Array)arr.Clone();
                        for (int i = 0; i < a.Length; i++)
                            if (a.GetValue(i) is Object e && map.TryGetValue(e, out var m))
                                a.SetValue(m, i);
                        v = a;
                    }
                    else if (v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                        v = Activator.CreateInstance(v.GetType(), v);
                    else if (v is Delegate || (t.Assembly == asm && v != null && !(v is Object) && !(v is string) && !f.FieldType.IsValueType))
                        continue;
                    f.SetValue(dst, v);
                }
            }
            if (src is Behaviour b)
                ((Behaviour)dst).m_enabled = b.m_enabled;
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        NotEditable = 8,
        DontSaveInEditor = 4,
        DontSaveInBuild = 16,
        DontSave = 52
    }
}
