// Stand-in for the Unity engine: GameObject (components, activation, find)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_activeInHierarchy;
        internal bool m_awoken;
        Transform m_transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, typeof(Transform))
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var tt = Array.Find(components, t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_transform = (Transform)Create(tt);
            EngineLoop.Register(this);
            m_activeInHierarchy = true;
            m_awoken = true;
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
        }

        GameObject(GameObject original)
        {
            name = original.name;
            layer = original.layer;
            tag = original.tag;
            m_activeSelf = original.m_activeSelf;
            EngineLoop.Register(this);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any integer is stored here, whereas Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public SceneManagement.Scene scene { get; internal set; }

        /// <summary>
        /// Any string is accepted here, whereas Unity rejects a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return m_activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            m_activeSelf = value;
            RefreshActive();
        }

        // The whole subtree takes its new state before any message is sent, so a parent's Awake/OnEnable
        // sees its children as active, as in Unity.
        internal void RefreshActive()
        {
            var changed = new List<GameObject>();
            MarkActive(changed);
            foreach (var go in changed)
            {
                bool wake = go.m_activeInHierarchy;
                go.m_awoken |= wake;
                foreach (var c in go.m_components.ToArray())
                {
                    if (wake)
                        EngineLoop.Awake(c);
                    if (c is Behaviour b)
                        EngineLoop.Refresh(b);
                }
            }
        }

        void MarkActive(List<GameObject> changed)
        {
            var parent = m_transform.parent;
            bool now = m_activeSelf && (parent == null || parent.gameObject.m_activeInHierarchy) && !m_destroyed;
            if (now == m_activeInHierarchy)
                return;
            m_activeInHierarchy = now;
            changed.Add(this);
            foreach (var child in m_transform.m_children)
                child.gameObject.MarkActive(changed);
        }

        Component Create(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is Transform t)
                m_transform = t;
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType.IsAbstract)
            {
                Debug.LogError("Cannot add component of abstract type " + componentType.Name);
                return null;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (rt != null && GetComponent(rt) == null && !rt.IsAbstract)
                        AddComponent(rt);
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType.IsInstanceOfType(m_transform) ? m_transform : ReplaceTransform(componentType);
            // No DisallowMultipleComponent check is made, so a second component of such a type is
            // added, where Unity refuses it.
            var c = Create(componentType);
            if (m_activeInHierarchy)
            {
                EngineLoop.Awake(c);
                if (c is Behaviour b)
                    EngineLoop.Refresh(b);
            }
            return c;
        }

        Transform ReplaceTransform(Type type)
        {
            var old = m_transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.CopyLocal(old);
            m_components[m_components.IndexOf(old)] = t;
            m_transform = t;
            t.SetParentRaw(old.parent, old.GetSiblingIndex());
            old.SetParentRaw(null, -1);
            foreach (var child in old.m_children.ToArray())
                child.SetParentRaw(t, -1);
            old.m_destroyed = true;
            return t;
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(this);
            map[this] = copy;
            foreach (var c in m_components)
            {
                var n = copy.Create(c.GetType());
                map[c] = n;
                if (c is Transform t)
                    ((Transform)n).CopyLocal(t);
            }
            foreach (var child in m_transform.m_children)
                child.gameObject.CloneTree(map).m_transform.SetParentRaw(copy.m_transform, -1);
            return copy;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
                if (c is T t)
                    return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_components)
                if (c is T t)
                    list.Add(t);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(results, includeInactive, false);
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (var t = m_transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.m_activeInHierarchy)
                    results.AddRange(t.gameObject.GetComponents<T>());
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }

        bool Collect<T>(List<T> list, bool includeInactive, bool first)
        {
            if (!includeInactive && !m_activeInHierarchy)
                return false;
            foreach (var c in m_components)
                if (c is T t)
                {
                    list.Add(t);
                    if (first)
                        return true;
                }
            foreach (var child in m_transform.m_children)
                if (child.gameObject.Collect(list, includeInactive, first))
                    return true;
            return false;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; t != null; t = t.parent)
                if (t.gameObject.m_activeInHierarchy && t.gameObject.GetComponent<T>() is T c)
                    return c;
            return default;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
                return;
            foreach (var child in m_transform.m_children.ToArray())
                child.gameObject.DestroyNow();
            foreach (var c in m_components.ToArray())
                EngineLoop.Retire(c);
            m_transform.SetParentRaw(null, -1);
            EngineLoop.Unregister(this);
            m_activeInHierarchy = false;
            foreach (var c in m_components)
                c.m_destroyed = true;
            m_components.Clear();
            base.DestroyNow();
        }
    }
}
