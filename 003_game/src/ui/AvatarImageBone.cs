/*
 * Two avatar image parts that put a 3D character model under the avatar image's root transform and
 * drive its animator and transform on each render. The bone variant shows one pooled prefab
 * instance for the main slot and applies its skin variant. The combine variant instantiates the
 * main prefab and merges auxiliary slot prefabs into its skinned mesh. Both build a model through
 * an enumerator kept in _process, which Render advances one step per call, and they skip animator
 * and transform updates until it finishes. Bones are looked up by the RoleBone.Hash of their
 * names.
 */
using game.ai.entity;
using game.mono.avatar;
using pure.assetdb;
using pure.scene.asset;
using pure.utils.memory;
using pure.utils.task;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace game.ui
{
    class AvatarImageBone : AvatarChild
    {
        /// <summary>
        /// Slot currently shown; Change compares against it so an equal slot does not restart
        /// loading, and Exit resets it to a default value so the next Change loads again.
        /// </summary>
        private RenderSlot _main;
        /// <summary>
        /// Bone components of the current model, searched linearly by Find; null when no model is
        /// loaded.
        /// </summary>
        private FbxBone_Dll[] _bones;
        private GameObject _model;
        private Animator _animator;

        /// <summary>
        /// Animator parameters pushed to the animator from image.anim.main on each render once
        /// loading has finished.
        /// </summary>
        private readonly AnimCollection.Collection _ac = new AnimCollection.Collection();
        private readonly SkinBoneEffect _skinEffect = new SkinBoneEffect();

        /// <summary>
        /// Pending load enumerator; while it is non-null, Render only advances it.
        /// </summary>
        private IEnumerator _process;

        private GameObject _prefab;

        internal override GameObject prefab { get { return _prefab; } }

        internal override void Enter()
        {
        }

        internal override void Exit()
        {
            // Returns the model to the pool before the slot is forgotten, so re-entering with the
            // same slot reloads.
            remove_model();
            _ac.Clear();
            _main = new RenderSlot();
        }

        internal override void Render()
        {
            // A finished enumerator is dropped here, so the animator and transform updates below
            // already run on the call that completes the load.
            if (_process != null && !_process.MoveNext())
            {
                _process = null;
            }

            if (_process != null) { return; }

            // Unity objects convert to false when null or destroyed, so a model that has gone away
            // is skipped.
            if (_animator)
            {
                _ac.Update(_animator, image.anim.main);
            }

            if (_model)
            {
                UpdateTransform(_model.transform);
            }
        }

        internal override void OnOrderChange(int v)
        {
            SetLayer(_model);
        }

        internal override void ClearAnimator()
        {
            // Only trigger parameters are removed; parameters of other types stay in the
            // collection.
            _ac.RemoveByType(AnimatorControllerParameterType.Trigger);
        }

        /// <summary>
        /// Every slot replaces the main model here, whatever its display kind; a new enumerator
        /// replaces any load in progress, which is abandoned without being resumed.
        /// </summary>
        internal override void Change(RenderSlot slot)
        {
            if (_main == slot) { return; }
            _main = slot;
            _process = load_process();
        }

        /// <summary>
        /// Loads _main.prefab, takes an instance from the pool and prepares it; if the prefab fails
        /// to load the enumerator ends with no model and Invoke is not called.
        /// </summary>
        private IEnumerator load_process()
        {
            remove_model();
            PrefabLoader l = new PrefabLoader();
            // instantLoad picks Read over Load; either way the loader is stepped to completion
            // below, yielding once per step so Render spreads the work over frames.
            IEnumerator p = instantLoad ? l.Read(_main.prefab, AssetLife.SceneLife) : l.Load(_main.prefab, AssetLife.SceneLife);
            while (p.MoveNext()) { yield return null; }
            if (!l.prefab) { yield break; }
            _model = GameObjectPool.Get(l.prefab, LifeMode.SceneLife);
            _animator = _model.GetComponentInChildren<Animator>();
            if (_animator)
            {
                // AlwaysAnimate keeps the animator updating even when its renderers are offscreen.
                _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
            _bones = _model.GetComponentsInChildren<FbxBone_Dll>();
            // Passing false keeps the model's local position, rotation and scale, placing it
            // relative to the image root instead of keeping its world placement.
            _model.transform.SetParent(image.rootTransform, false);
            _prefab = l.prefab;
            SetLayer(_model);
            GameObjectUtils.SetActive(_model, true);
            // Switches on every renderer found under the model before it is first positioned.
            Renderer[] rs = _model.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rs)
            {
                r.enabled = true;
            }
            UpdateTransform(_model.transform);
            // Skin variant and Invoke come last, after the model is parented, layered and placed.
            build_variant();
            Invoke();
        }

        /// <summary>
        /// Clears effects from the previous variant, lets SkinVariantBuilder fill _skinEffect for
        /// _main.variant on the current model, then starts them.
        /// </summary>
        private void build_variant()
        {
            _skinEffect.Clear();
            SkinVariantBuilder v = new SkinVariantBuilder();
            v.obj = _model;
            v.variant = _main.variant;
            v.effects = _skinEffect;
            v.Execute();
            _skinEffect.Play();
        }

        /// <summary>
        /// Hands the instance back to the pool instead of destroying it and clears every cached
        /// reference, so Find and Render see no model; with nothing loaded it only clears the
        /// caches.
        /// </summary>
        private void remove_model()
        {
            if (_model)
            {
                GameObjectPool.Back(_model);
                _model = null;
            }
            _animator = null;
            _bones = null;
            _prefab = null;
            _ac.Clear();
            _skinEffect.Clear();
        }

        /// <summary>
        /// Hashes each bone's name on every call and returns the first bone matching bhash; null
        /// when no model is loaded or nothing matches.
        /// </summary>
        internal override Transform Find(int bhash)
        {
            if (_bones != null)
            {
                foreach (FbxBone_Dll b in _bones)
                {
                    if (b && RoleBone.Hash(b.name) == bhash)
                    {
                        return b.transform;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Change only records what changed as invalidate flags, and Render starts buildprocess when
    /// Style or Prefab is flagged.
    /// </summary>
    class AvatarImageCombine : AvatarChild
    {
        private RenderSlot _main;


        private SkinnedMeshRenderer _smr;
        private Animator _animator;
        private GameObject _model;

        private GameObject _prefab;

        /// <summary>
        /// Pending change flags: Prefab when the main slot changed, Style when an auxiliary part
        /// was added, replaced or removed.
        /// </summary>
        private InvalidateCache _invalidate = new InvalidateCache();

        /// <summary>
        /// Combiner holding the current merge of auxiliary parts into _smr; disposed before each
        /// new combine and on Exit.
        /// </summary>
        private RecruisiveMeshCombiner _combine;

        private IEnumerator _process;

        /// <summary>
        /// Auxiliary parts keyed by RenderSlot.bone, so a later slot for the same bone replaces the
        /// earlier one.
        /// </summary>
        private readonly Dictionary<int, AvatarPart> _auxilary = new Dictionary<int, AvatarPart>();

        /// <summary>
        /// Main model bones keyed by the RoleBone.Hash of their names, filled when the main model
        /// is built.
        /// </summary>
        private readonly Dictionary<int, FbxBone_Dll> _bonespace = new Dictionary<int, FbxBone_Dll>();
        private readonly SkinBoneEffect _skinEffect = new SkinBoneEffect();

        private AnimCollection.Collection _ac = new AnimCollection.Collection();

        private void change_main(RenderSlot val)
        {
            if (_main != val)
            {
                _main = val;
                // Clearing _prefab makes buildprocess load the new slot's prefab instead of
                // reusing the old one.
                _prefab = null;
                _invalidate.Add(InvalidateType.Prefab);
            }
        }

        /// <summary>
        /// An unavailable slot removes the part for its bone and flags Style only if a part
        /// existed; an available slot creates or updates the part, and a different slot drops the
        /// loaded prefab and avatar info so buildprocess loads them again.
        /// </summary>
        private void change_auxilary(RenderSlot slot)
        {
            if (!slot.Available())
            {
                AvatarPart v;
                if (_auxilary.TryGetValue(slot.bone, out v))
                {
                    _auxilary.Remove(slot.bone);
                    _invalidate.Add(InvalidateType.Style);
                }
                return;
            }
            AvatarPart aux;
            if (!_auxilary.TryGetValue(slot.bone, out aux))
            {
                aux = new AvatarPart();
                _auxilary.Add(slot.bone, aux);
            }
            if (aux.slot != slot)
            {

                aux.slot = slot;
                aux.prefab = null;
                aux.avatar = null;
                _invalidate.Add(InvalidateType.Style);
            }
        }
        internal override void Change(RenderSlot slot)
        {
            // DisplayMain slots replace the main model; every other slot is an auxiliary part.
            if (slot.rdisplay == RenderDisplay.DisplayMain)
            {
                change_main(slot);
                return;
            }
            change_auxilary(slot);
        }

        internal override Transform Find(int bhash)
        {
            FbxBone_Dll v;
            // A bone whose object has been destroyed gives null, the same as a missing one.
            return _bonespace.TryGetValue(bhash, out v) && v ? v.transform : null;
        }

        internal override void Enter()
        {
            _invalidate.Add(InvalidateType.All);
        }

        /// <summary>
        /// Resets the main slot, parts, model and combiner, then flags everything so the next build
        /// starts from nothing.
        /// </summary>
        internal override void Exit()
        {
            _prefab = null;
            _main = new RenderSlot();
            _auxilary.Clear();
            remove_model();
            _smr = null;
            if (_combine != null)
            {
                _combine.Dispose();
                _combine = null;
            }
            _invalidate.Add(InvalidateType.All);
        }

        internal override void Render()
        {
            // Any pending variant or reload starts a new build and drops the one in progress
            // before it is resumed, as that one may be enumerating parts that have since changed.
            if (_invalidate.Contains(InvalidateType.Style) || _invalidate.Contains(InvalidateType.Prefab))
            {
                _process = buildprocess();
            }
            // Advances the build one step per render; animator and transform updates wait until it
            // has finished.
            if (_process != null && !_process.MoveNext())
            {
                _process = null;
            }
            if (_process != null) { return; }
            if (_animator)
            {
                _ac.Update(_animator, image.anim.main);
            }
            if (_model)
            {
                UpdateTransform(_model.transform);
            }
        }

        internal override void ClearAnimator()
        {
            _ac.RemoveByType(AnimatorControllerParameterType.Trigger);
        }


        /// <summary>
        /// Rebuilds in stages: when Prefab is flagged it reloads and reinstantiates the main model,
        /// then loads auxiliary prefabs not yet loaded, recombines all parts into the main skinned
        /// mesh, places the model and plays skin effects. A failed load or a part prefab without
        /// AvatarInfo_Dll ends the build early, skipping Invoke.
        /// </summary>
        private IEnumerator buildprocess()
        {
            InvalidateCache cache = _invalidate;
            // Clearing the field now lets a change made during this build flag a new one, which
            // Render starts on its next call.
            _invalidate.Clear();
            PrefabLoader loader = new PrefabLoader();

            IEnumerator p = null;

            if (cache.Contains(InvalidateType.Prefab))
            {
                remove_model();
                // When the main slot did not change, _prefab is still set, so the loaded prefab is
                // reused and only a new instance is made.
                if (!_prefab)
                {
                    p = instantLoad ? loader.Read(_main.prefab, AssetLife.SceneLife) : loader.Load(_main.prefab, AssetLife.SceneLife);
                    while (p.MoveNext()) { yield return null; }
                    if (!loader.prefab) { yield break; }
                    _prefab = loader.prefab;
                }

                // Instantiated rather than taken from the pool, which is why remove_model destroys
                // it.
                _model = GameObjectUtils.Instantiate(_prefab);
                GameObjectUtils.SetActive(_model, true);
                // These flags keep the runtime instance out of saved scenes and builds.
                _model.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                _model.transform.SetParent(image.rootTransform, false);
                _smr = _model.GetComponentInChildren<SkinnedMeshRenderer>();
                _animator = _model.GetComponentInChildren<Animator>();
                if (_animator)
                {
                    _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                    _animator.speed = 1;
                }

                FbxBone_Dll[] bs = _model.GetComponentsInChildren<FbxBone_Dll>();
                for (int i = 0; i < bs.Length; ++i)
                {
                    FbxBone_Dll b = bs[i];
                    int hash = RoleBone.Hash(b.name);

                    // Dictionary.Add throws if two bone names hash to the same value; each bone is
                    // also registered with the skin effect that the combiner later receives.
                    _bonespace.Add(hash, bs[i]);

                    _skinEffect.Add(b);

                }
            }

            if (_auxilary.Count > 0)
            {
                // Only parts without a loaded prefab are loaded, one after another through the
                // same loader; parts loaded in an earlier build keep theirs.
                IEnumerable<AvatarPart> a = _auxilary.Values.Where(aux => !aux.prefab);
                foreach (AvatarPart aux in a)
                {
                    p = instantLoad ? loader.Read(aux.slot.prefab, AssetLife.SceneLife) : loader.Load(aux.slot.prefab, AssetLife.SceneLife);
                    while (p.MoveNext()) { yield return null; }
                    if (!loader.prefab) { yield break; }
                    aux.avatar = loader.prefab.GetComponent<AvatarInfo_Dll>();
                    if (!aux.avatar)
                    {
                        pure.utils.debug.GlobalLogger.Error(string.Format("{0} has no AvatarInfo", loader.prefab), loader.prefab);
                        yield break;
                    }
                    aux.prefab = loader.prefab;
                }

                // All auxiliary parts are combined, not only the newly loaded ones; the previous
                // combiner is disposed and the skin effects stopped first.
                using (RecycleListVO<AvatarPart> v = new RecycleListVO<AvatarPart>())
                {
                    List<AvatarPart> os = v.list;
                    os.AddRange(_auxilary.Values);
                    if (_combine != null)
                    {
                        _combine.Dispose();
                    }

                    _skinEffect.Stop();
                    _combine = new RecruisiveMeshCombiner();
                    _combine.smr = _smr;
                    _combine.skinEffect = _skinEffect;
                    _combine.Combine(os);
                }
            }
            if (_model)
            {
                SetLayer(_model);
                UpdateTransform(_model.transform);
                GameObjectUtils.SetActive(_model, true);
                if (_animator) // work around first frame render 
                {
                    // The mesh stays hidden for one frame and until base layer 0 leaves any
                    // transition, so it is only shown once the pushed parameters have taken
                    // effect.
                    _smr.enabled = false;
                    _ac.Update(_animator, image.anim.main);
                    yield return null;
                    while (_animator.IsInTransition(0))
                    {
                        yield return null;
                    }

                    _smr.enabled = true;
                }

            }
            // Restarts the effects that were stopped before combining.
            _skinEffect.Play();
            Invoke();
        }

        internal override void OnOrderChange(int v)
        {
            SetLayer(_model);
        }

        /// <summary>
        /// Destroys the instance after 0.1 seconds and clears bones, effects, animator and
        /// parameters; _smr, _prefab and _combine are left for the caller.
        /// </summary>
        private void remove_model()
        {
            if (_model)
            {
                Object.Destroy(_model, 0.1f);
                _model = null;
            }
            _bonespace.Clear();
            _skinEffect.Clear();
            _animator = null;
            _ac.Clear();
        }
    }
}
