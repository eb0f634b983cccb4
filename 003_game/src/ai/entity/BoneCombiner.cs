/*
 * Attaches auxiliary prefabs to bone markers found under a root transform, keyed by a hash of the
 * bone name. Change records a slot per key and flags a Mesh rebuild. DrawModel, run as a
 * coroutine, calls build_process, which detaches the prefabs set by the last build, loads every
 * part not yet cached, then indexes the FbxBone_Dll components under the root by RoleBone.Hash of
 * their names and gives each matching bone its part's prefab. A load failure stops before the
 * flags are cleared, so the next DrawModel retries.
 */
using pure.assetdb;
using pure.scene.asset;
using pure.ticker;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace game.ai.entity
{
    public class BoneCombiner
    {

        Transform _transform;

        InvalidateCache _invalidate;

        public bool success { get; private set; }
        /// <summary>
        /// One attachment: the requested slot and, once loaded, its prefab.
        /// </summary>
        class BonePart
        {
            internal GameObject prefab;
            internal RenderSlot file;
        }
        /// <summary>
        /// Keys are compared in build_process with RoleBone.Hash of each bone's name. A part whose
        /// key matches no bone is still loaded but never attached.
        /// </summary>
        Dictionary<int, BonePart> _auxilary = new Dictionary<int, BonePart>();
        readonly int _layer;
        /// <summary>
        /// Bones that received a prefab in the last build, kept so that prefab can be cleared on
        /// rebuild or disable.
        /// </summary>
        Dictionary<int,FbxBone_Dll> _bones = new Dictionary<int, FbxBone_Dll>();
        public BoneCombiner(Transform root)
        {
            _transform = root;
            _layer = root.gameObject.layer;
        }

        public bool Change(int aux, RenderSlot value)
        {
            // An unavailable slot removes the part, returning true and requesting a rebuild only
            // if the key was present.
            if (!value.Available())
            {
                if (_auxilary.ContainsKey(aux))
                {
                    _auxilary.Remove(aux);
                    Invalidate(InvalidateType.Mesh);
                    return true;
                }
                return false;
            }
            BonePart val;
            if (!_auxilary.TryGetValue(aux, out val))
            {
                val = new BonePart();
                _auxilary.Add(aux, val);
            }
            if (val.file != value)
            {
                // Clearing the cached prefab makes build_process load the new slot's prefab.
                val.prefab = null;
                val.file = value;
                Invalidate(InvalidateType.Mesh);
                return true;
            }
            return false;
        }
        public IEnumerator DrawModel()
        {
            success = true;
            if (IsInvalidate(InvalidateType.Prefab) || IsInvalidate(InvalidateType.Mesh))
            {
                var e = build_process();
                while (e.MoveNext())
                {
                    yield return null;
                }
            }
        }
        IEnumerator build_process()
        {
            using (var locker = new RecycleListVO<pure.scene.asset.FbxBone_Dll>())
            {
                // Every previous attachment is undone first, so a bone whose part was removed ends
                // up with no prefab.
                foreach (var v in _bones.Values)
                {
                    v.prefab = null;
                }
                _bones.Clear();
                var loader = new PrefabLoader();
                if (_auxilary.Count > 0)
                {
                    foreach (var aux in _auxilary.Values.Where(aux => !aux.prefab).ToList())
                    {
                        var e = loader.Load(aux.file.prefab, AssetLife.SceneLife);
                        while (e.MoveNext())
                        {
                            yield return null;
                        }
                        if (!loader.prefab)
                        {
                            success = false;
                            yield break;
                        }
                        aux.prefab = loader.prefab;
                    }
                    var list = locker.list;
                    // Bones are gathered from the hierarchy on each build, so bones added since
                    // the last build are found.
                    _transform.GetComponentsInChildren(list);
                    Dictionary<int, FbxBone_Dll> collect = new Dictionary<int, FbxBone_Dll>();
                    try
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            var v = list[i];

                            int key = RoleBone.Hash(v.name);
                            // When two bones hash alike, the first found keeps the key and gets
                            // the layer, and the later one is only logged.
                            if (!collect.ContainsKey(key))
                            {
                                collect.Add(key, v);
                                v.gameObject.layer = _layer;
                            }
                            else
                            {
                                GlobalLogger.Error(string.Format("{0} fxbone [{1}] conflict", _transform, v.name));
                            }
                        }
                        foreach (var pair in _auxilary)
                        {
                            FbxBone_Dll val;
                            if (collect.TryGetValue(pair.Key, out val))
                            {
                                val.prefab = pair.Value.prefab;
                                _bones.Add(pair.Key, val);
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // An exception while indexing or assigning is logged and swallowed, and
                        // the flags are still cleared below.
                        GlobalLogger.Error(e);
                    }
                }
                // Also reached with no parts, which leaves every bone without a prefab.
                _invalidate.Clear();
            }
        }
        protected bool IsInvalidate(InvalidateType type)
        {
            return _invalidate.Contains(type);
        }
        void Invalidate(InvalidateType type)
        {
            _invalidate.Add(type);
        }

        internal void OnEnable()
        {
            _invalidate.Add(InvalidateType.All);
        }

        internal void OnDisable()
        {
            _auxilary.Clear();
            Invalidate(InvalidateType.All);
            // Detaches the prefabs from the bones the last build assigned.
            foreach(var v in _bones.Values)
            {
                v.prefab = null;
            }
            _bones.Clear();
        }
    }
}
