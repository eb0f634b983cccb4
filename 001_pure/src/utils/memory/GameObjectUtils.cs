using System.Collections.Generic;
using pure.scene;
using UnityEngine;

namespace pure.utils.memory
{
    public static class GameObjectUtils
    {
        private static GameObject s_longLive;
        private static readonly List<InstanceIdCollection_Dll> s_collections = new List<InstanceIdCollection_Dll>();

        /// <summary>
        /// Created on first use and kept across scene loads; hosts the framework's hidden
        /// components and long-life pooled objects.
        /// </summary>
        public static GameObject longLiveObject
        {
            get
            {
                if (!s_longLive)
                {
                    s_longLive = new GameObject("LongLiveObject");
                    Object.DontDestroyOnLoad(s_longLive);
                }
                return s_longLive;
            }
        }

        public static void SetActive(GameObject go, bool active)
        {
            if (go && go.activeSelf != active) go.SetActive(active);
        }

        public static void SetLayerRecusive(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) SetLayerRecusive(t.GetChild(i), layer);
        }

        /// <summary>
        /// Names from below root down to t joined by '/': "Canvas/Panel/Icon".
        /// </summary>
        public static string GetFullPath(this Transform t, Transform root = null)
        {
            var path = t.name;
            for (var p = t.parent; p && p != root; p = p.parent) path = p.name + "/" + path;
            return path;
        }

        public static void Add(InstanceIdCollection_Dll c)
        {
            if (!s_collections.Contains(c)) s_collections.Add(c);
        }

        public static void Remove(InstanceIdCollection_Dll c)
        {
            s_collections.Remove(c);
        }

        /// <summary>
        /// Looks the id up in every enabled InstanceIdCollection_Dll; null when none has it.
        /// </summary>
        public static T InstanceIdToObject<T>(this int id) where T : Object
        {
            T obj;
            for (int i = 0; i < s_collections.Count; i++)
            {
                if (s_collections[i] && s_collections[i].TryGet(id, out obj)) return obj;
            }
            return null;
        }
    }

    /// <summary>
    /// Reuses instances of prefabs. Back deactivates an instance and keeps it for the next Get of
    /// the same prefab; long-life instances wait under GameObjectUtils.longLiveObject, scene-life
    /// ones stay in the scene and are gone after it unloads. Objects the pool did not make are
    /// destroyed by Back.
    /// </summary>
    public static class GameObjectPool
    {
        private static readonly Dictionary<GameObject, Stack<GameObject>> s_free = new Dictionary<GameObject, Stack<GameObject>>();
        private static readonly Dictionary<GameObject, KeyValuePair<GameObject, LifeMode>> s_used = new Dictionary<GameObject, KeyValuePair<GameObject, LifeMode>>();

        public static GameObject Get(GameObject prefab, LifeMode mode = LifeMode.LongLife)
        {
            Stack<GameObject> stack;
            if (!s_free.TryGetValue(prefab, out stack))
            {
                stack = new Stack<GameObject>();
                s_free.Add(prefab, stack);
            }
            GameObject go = null;
            while (!go && stack.Count > 0) go = stack.Pop();
            if (!go) go = Object.Instantiate(prefab);
            go.transform.SetParent(null, false);
            s_used[go] = new KeyValuePair<GameObject, LifeMode>(prefab, mode);
            return go;
        }

        public static void Back(GameObject go)
        {
            KeyValuePair<GameObject, LifeMode> src;
            if (!go) return;
            if (!s_used.TryGetValue(go, out src))
            {
                Object.Destroy(go);
                return;
            }
            s_used.Remove(go);
            go.SetActive(false);
            go.transform.SetParent(src.Value == LifeMode.LongLife ? GameObjectUtils.longLiveObject.transform : null, false);
            s_free[src.Key].Push(go);
        }

        /// <summary>
        /// True while an instance of the prefab made by the pool is still alive, idle or in use.
        /// </summary>
        public static bool Contains(GameObject prefab)
        {
            Stack<GameObject> stack;
            if (s_free.TryGetValue(prefab, out stack))
            {
                foreach (var go in stack)
                    if (go) return true;
            }
            foreach (var pair in s_used)
                if (pair.Value.Key == prefab && pair.Key) return true;
            return false;
        }
    }
}
