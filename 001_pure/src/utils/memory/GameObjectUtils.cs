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

        private static GameObject s_sceneLife;

        public static GameObject sceneLifeObject
        {
            get
            {
                if (!s_sceneLife) s_sceneLife = new GameObject("SceneLifeObject");
                return s_sceneLife;
            }
        }

        public static void DestroySceneLifeObject()
        {
            if (s_sceneLife) Object.Destroy(s_sceneLife);
            s_sceneLife = null;
        }

        public static void SetActive(GameObject go, bool active)
        {
            if (go && go.activeSelf != active) go.SetActive(active);
        }

        public static void SetLayerRecusive(this Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) SetLayerRecusive(t.GetChild(i), layer);
        }

        /// <summary>
        /// Destroys o at once; a transform stands for its whole object.
        /// </summary>
        public static void DestroyImmediate(this Object o)
        {
            Object.DestroyImmediate(o is Transform t ? t.gameObject : o);
        }

        public static GameObject Instantiate(GameObject prefab)
        {
            return Object.Instantiate(prefab);
        }

        public static void RemoveAllChildren(this Transform t)
        {
            for (var i = t.childCount - 1; i >= 0; i--) Object.DestroyImmediate(t.GetChild(i).gameObject);
        }

        /// <summary>
        /// Gives dst the clip and playback settings of src.
        /// </summary>
        public static void CopyTo(this AudioSource src, AudioSource dst)
        {
            dst.clip = src.clip;
            dst.outputAudioMixerGroup = src.outputAudioMixerGroup;
            dst.loop = src.loop;
            dst.playOnAwake = src.playOnAwake;
            dst.volume = src.volume;
            dst.priority = src.priority;
        }

        public static T FindBone<T>(GameObject root, string bone) where T : Component
        {
            foreach (var c in root.GetComponentsInChildren<T>(true))
                if (c.name == bone) return c;
            return null;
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

        private static readonly Dictionary<GameObject, LifeMode> s_modes = new Dictionary<GameObject, LifeMode>();

        public static void PreInstantiate(GameObject prefab, LifeMode mode, int size)
        {
            for (int i = 0; i < size; i++) prefab.Get(mode).Back();
        }

        public static void ClearPool(LifeMode mode)
        {
            foreach (var pair in s_free)
            {
                if (!s_modes.TryGetValue(pair.Key, out var m) || m != mode) continue;
                foreach (var go in pair.Value)
                    if (go) Object.Destroy(go);
                pair.Value.Clear();
            }
        }

        public static void PurgePool(LifeMode mode)
        {
            ClearPool(mode);
            var prefabs = new List<GameObject>();
            foreach (var pair in s_modes)
                if (pair.Value == mode) prefabs.Add(pair.Key);
            foreach (var prefab in prefabs)
            {
                s_free.Remove(prefab);
                s_modes.Remove(prefab);
            }
        }

        public static GameObject Get(this GameObject prefab, LifeMode mode = LifeMode.LongLife)
        {
            Stack<GameObject> stack;
            if (!s_free.TryGetValue(prefab, out stack))
            {
                stack = new Stack<GameObject>();
                s_free.Add(prefab, stack);
            }
            GameObject go = null;
            while (!go && stack.Count > 0) go = stack.Pop();
            if (!go) go = Object.Instantiate(prefab).AddComponent<GameObjectPoolInfo>().gameObject;
            go.transform.SetParent(null, false);
            s_used[go] = new KeyValuePair<GameObject, LifeMode>(prefab, mode);
            s_modes[prefab] = mode;
            return go;
        }

        /// <summary>
        /// A prefab the pool already made instances of, found by its name.
        /// </summary>
        public static bool TryGetPrefab(string name, LifeMode mode, out GameObject prefab)
        {
            foreach (var p in s_free.Keys)
            {
                if (p && p.name == name)
                {
                    prefab = p;
                    return true;
                }
            }
            prefab = null;
            return false;
        }

        public static bool isUsingPrefab(GameObject go, GameObject prefab)
        {
            return s_used.TryGetValue(go, out var src) && src.Key == prefab;
        }

        public static void Back(this GameObject go)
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
            if (s_free.TryGetValue(src.Key, out var stack)) stack.Push(go);
            else Object.Destroy(go);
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

    /// <summary>
    /// Put on every instance the pool makes; autoLayer off asks users to leave its layer alone.
    /// </summary>
    public class GameObjectPoolInfo : MonoBehaviour
    {
        public bool autoLayer = true;
    }
}
