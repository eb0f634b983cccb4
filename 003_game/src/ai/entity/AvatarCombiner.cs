/*
 * Builds a character's visible model from a main prefab plus numbered auxiliary parts, and
 * rebuilds only what has been marked stale. ChangeModel and ChangeAuxilary record the new slots
 * and add Prefab or Mesh flags to _invalidate. DrawModel is then driven as a coroutine, and
 * buildprocess instantiates the main model under the root, indexes its FbxBone_Dll children by
 * name, loads any auxiliary prefab not yet cached and hands everything to a fresh MeshCombiner.
 * Flags are cleared only when a build runs to its end, so a failed load leaves them set and the
 * next DrawModel tries again. OnDisable drops all slots, parts and the model, then marks
 * everything stale.
 */
using game.mono.avatar;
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
    public class AvatarCombiner
    {
        /// <summary>
        /// Main slot. When a prefab is given directly, this only carries the index, bone and
        /// display values; buildprocess loads from its prefab field only while _prefab is null.
        /// </summary>
        RenderSlot _main;
        /// <summary>
        /// Skinned renderer of the instantiated model. It is kept across Mesh-only rebuilds, so
        /// parts can be combined onto it again without re-instantiating the model.
        /// </summary>
        SkinnedMeshRenderer _smr;
        GameObject _prefab;

        readonly Transform _transform;

        InvalidateCache _invalidate;

        public GameObject model { get; private set; }

        public bool success { get; private set; }

        public AvatarCombiner(GameObject root):this(root.transform)
        {
        }
        MeshCombiner _combine;
        /// <summary>
        /// Parts keyed by the caller's slot number. Each part caches its loaded prefab and
        /// AvatarInfo_Dll until its slot changes.
        /// </summary>
        Dictionary<int, AvatarPart> _auxilary = new Dictionary<int, AvatarPart>();
        /// <summary>
        /// Bone components of the current model, keyed by GameObject name. buildprocess fills it
        /// and remove_model empties it.
        /// </summary>
        Dictionary<string, FbxBone_Dll> _bonespace = new Dictionary<string, FbxBone_Dll>();
        readonly int _layer;
        public AvatarCombiner(Transform root)
        {
            _transform = root;
            _layer = root.gameObject.layer;
        }

        public void ChangeModel(GameObject val)
        {
            // Passing the same prefab again does nothing, so no rebuild is requested.
            if (_prefab != val)
            {
                _prefab = val;
                // This drops any slot set through the other overload. A null prefab leaves the
                // slot at default, and buildprocess will then load the default slot's prefab.
                _main = default(RenderSlot);
                if (_prefab)
                {
                    _main.index = RoleBone.Main;
                    _main.bone = RoleBone.Main;
                    _main.display = 16;
                }
                invalidate(InvalidateType.Prefab);
            }
        }
        public bool ChangeModel(RenderSlot val)
        {
            if (_main != val)
            {
                _main = val;
                // Clearing the direct prefab makes buildprocess load the model from this slot's
                // prefab.
                _prefab = null;
                invalidate(InvalidateType.Prefab);
                return true;
            }
            return false;
        }
        public bool ChangeAuxilary(int aux,RenderSlot value)
        {
            // An unavailable slot means removal. The part is dropped and a Mesh rebuild is
            // requested only if the part existed, and the return value says whether anything
            // changed.
            if(!value.Available())
            {
                AvatarPart part;
                if(_auxilary.TryGetValue(aux,out part))
                {
                    _auxilary.Remove(aux);
                    invalidate(InvalidateType.Mesh);
                    return true;
                }
                return false;
            }
            AvatarPart val;
            if (!_auxilary.TryGetValue(aux,out val))
            {
                val = new AvatarPart();
                _auxilary.Add(aux, val);
            }
            if (val.slot!=value)
            {
                val.slot = value;
                // Dropping the cached prefab and AvatarInfo_Dll makes buildprocess reload this
                // part. Setting the same slot again returns false and leaves the cache alone.
                val.prefab = null;
                val.avatar = null;
                invalidate(InvalidateType.Mesh);
                return true;
            }
            return false;
        }
        /// <summary>
        /// success is reset to true on every call and only a failed load or a part without
        /// AvatarInfo sets it false. With no pending flag this finishes without yielding.
        /// </summary>
        public IEnumerator DrawModel()
        {
            success = true;
            if(is_invalidate(InvalidateType.Prefab) || is_invalidate(InvalidateType.Mesh))
            {
                var e = buildprocess();
                while(e.MoveNext())
                {
                    yield return null;
                }
            }
        }

        IEnumerator buildprocess()
        {
            // One loader serves the main model and every part. Its prefab is read right after each
            // Load finishes, before the next Load replaces it.
            var loader = new PrefabLoader();
            IEnumerator e;
            if (_invalidate.Contains(InvalidateType.Prefab))
            {
                remove_model();
                if (!_prefab)
                {
                    e = loader.Load(_main.prefab, AssetLife.SceneLife);
                    while (e.MoveNext())
                    {
                        yield return null;
                    }
                    // This returns before _invalidate.Clear, so the Prefab flag stays set for a
                    // retry.
                    if (!loader.prefab)
                    {
                        success = false;
                        yield break;
                    }
                    _prefab = loader.prefab;
                }
                model = UnityEngine.Object.Instantiate(_prefab);
                GameObjectUtils.SetActive(model, true);
                model.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                model.transform.SetParent(_transform, false);

                _smr = model.GetComponentInChildren<SkinnedMeshRenderer>();
                {
                    var fbx = model.GetComponentsInChildren<FbxBone_Dll>();
                    for (int i = 0; i < fbx.Length; i++)
                    {
                        // Bone names must be unique within one model, because Dictionary.Add
                        // throws on a repeated key.
                        _bonespace.Add(fbx[i].name, fbx[i]);
                    }
                }

                model.transform.SetLayerRecusive(_layer);
            }
            if(_auxilary.Count>0)
            {
                // Only parts without a cached prefab are loaded, from a copy, so adding or removing
                // parts while this loop is suspended does not break the enumeration.
                foreach (var aux in _auxilary.Values.Where(aux => !aux.prefab).ToList())
                {
                    e = loader.Load(aux.slot.prefab, AssetLife.SceneLife);
                    while (e.MoveNext())
                    {
                        yield return null;
                    }
                    if (!loader.prefab)
                    {
                        success = false;
                        yield break;
                    }
                    // Each loaded part must carry AvatarInfo_Dll. Without it the build stops with
                    // success false and the part stays uncached, so it is loaded again next time.
                    aux.avatar = loader.prefab.GetComponent<AvatarInfo_Dll>();
                    if (!aux.avatar)
                    {
                        GlobalLogger.Error(string.Format("{0} has no AvatarInfo", loader.prefab));
                        success = false;
                        yield break;
                    }
                    aux.prefab = loader.prefab;
                }

                // Every part, cached or newly loaded, goes to the combiner. The list is borrowed
                // from a recycled pool for the length of the using block.
                using (var locker = new RecycleListVO<AvatarPart>())
                {
                    var list = locker.list;
                    list.AddRange(_auxilary.Values);
                    if (_combine!=null)
                    {
                        // The previous combiner is disposed before a new one is built for the
                        // current parts.
                        _combine.Dispose();
                    }
                    _combine = new MeshCombiner(1);
                    _combine.Execute(_smr, list, _main);
                }
            }
            // Reached only when every load succeeded; clearing the flags here marks the model as
            // current.
            _invalidate.Clear();
        }
        bool is_invalidate(InvalidateType type)
        {
            return _invalidate.Contains(type);
        }
        void remove_model()
        {
            if(model)
            {
                // Destroy is deferred by 0.1 seconds, but model is nulled at once, so later code
                // treats the avatar as having no model.
                UnityEngine.Object.Destroy(model, 0.1f);
                model = null;
            }
            _bonespace.Clear();
        }
        
        void invalidate(InvalidateType type)
        {
            _invalidate.Add(type);
        }

        internal void Clear()
        {
            remove_model();
        }

        internal void OnEnable()
        {
            _invalidate.Add(InvalidateType.All);
        }

        internal void OnDisable()
        {
            // Leaves the combiner with no model, slots or parts. The All flag makes the next
            // DrawModel rebuild once new slots are set.
            _prefab = null;
            _main = default(RenderSlot);
            _auxilary.Clear();
            remove_model();
            _smr = null;
            if (_combine!=null)
            {
                _combine.Dispose();
                _combine = null;
            }
            _invalidate.Add(InvalidateType.All);
        }
        
    }
}
