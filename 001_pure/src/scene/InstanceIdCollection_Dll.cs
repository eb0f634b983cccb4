/*
 * Maps serialized integer ids to Unity objects; the component registers with GameObjectUtils when
 * enabled, also in edit mode, and unregisters on destroy.
 */
using System.Collections.Generic;

using pure.utils.memory;

using UnityEngine;

namespace pure.scene
{
    [ExecuteInEditMode]
    public abstract class InstanceIdCollection_Dll : MonoBehaviour
    {
        private Dictionary<int, UnityEngine.Object> _runtime;

        protected void OnEnable()
        {
            GameObjectUtils.Add(this);
        }

        internal bool TryGet<T>(int id, out T obj) where T : UnityEngine.Object
        {
            return dictionary_search(id, out obj);
        }

        /// <summary>
        /// The first lookup builds _runtime from _list, skipping null or destroyed objects and
        /// keeping the first object for a repeated id, and later lookups reuse that cache. It
        /// returns false when the id is absent, and also when the stored object is not a T, because
        /// the failed cast gives null.
        /// </summary>
        private bool dictionary_search<T>(int id, out T obj) where T : UnityEngine.Object
        {
            Object val;
            if (_runtime == null)
            {
                _runtime = new Dictionary<int, UnityEngine.Object>(_list.Length);
                for (int i = 0; i < _list.Length; i++)
                {
                    int key = _list[i].id;
                    UnityEngine.Object value = _list[i].obj;
                    if (value && !_runtime.ContainsKey(key))
                    {
                        _runtime.Add(key, value);
                    }
                }
            }
            if (_runtime.TryGetValue(id, out val))
            {
                obj = (val as T);
                return obj;
            }
            obj = null;
            return false;
        }

        protected void OnDestroy()
        {
            GameObjectUtils.Remove(this);
        }

        [SerializeField]
        [HideInInspector]
        private InstancePair[] _list = new InstancePair[0];

        [System.Serializable]
        private class InstancePair
        {
            [SerializeField]
            public int id;

            [SerializeField]
            public Object obj;
        }
    }

}
