/*
 * Components that deserialize a tree from bytes stored on the component; all components of the
 * same type with an equal content hash share one parsed tree.
 */
using game.ai;
using game.manager;
using pure.database.tree;
using pure.utils;
using System.Collections.Generic;
using UnityEngine;
namespace game.mono.ai
{
    [DisallowMultipleComponent]
    public abstract class TreeData_Dll<T> : TreeSource<T> where T : TreeCore
    {
        [SerializeField, HideInInspector] private byte[] _data = new byte[] { };
        [SerializeField, HideInInspector] private int _contentHash;

        private T _tree;
        /// <summary>
        /// Static per closed generic type, so each tree type has its own cache and its own
        /// ClearCallback subscription.
        /// </summary>
        private static Dictionary<int, T> m_cache = new Dictionary<int, T>();

        static TreeData_Dll()
        {
            EntityManager.ClearCallback += clear;
        }

        private static void clear()
        {
            m_cache.Clear();
        }

        public override T GetControl()
        {
            if (_tree != null)
            {
                return _tree;
            }

            if (!m_cache.TryGetValue(_contentHash, out var t))
            {
                t = Bin2Tree.Read<T>(_data, name);
                // A shared tree keeps the key and GameObject id of whichever component parsed it
                // first.
                t.treeSourceKey = name;
                t.treeSourceId = gameObjectInstanceId;
                m_cache.Add(_contentHash, t);
            }

            // The per-instance reference survives a cache clear.
            _tree = t;
            return t;
        }
    }

    public abstract class FireFxData_Dll : TreeData_Dll<game.ai.firefx.FireFxRoot>
    {
    }

    public abstract class SceneActData_Dll : TreeData_Dll<game.ai.scenetree.SceneActRoot>
    {
    }

    public abstract class PersonalityData_Dll : TreeData_Dll<game.ai.personality.PersonalityRoot>
    {
    }
}
