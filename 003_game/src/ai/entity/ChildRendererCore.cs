/*
 * Abstract child renderer of a ComplexRenderer that owns the model GameObject and keeps it
 * attached to bones. Enter binds it to the parent and its entity, takes the parent model's
 * transform as root and hashes the name. Each Tick runs the subclass's OnTick, then places the
 * model according to boneMode, pushes replacement bones into the entity's bone collection and
 * syncs bone linkers. LinkBone finds the sibling renderer that supplies requireBone and re-parents
 * through AttachToBone; FetchComponent, called once a model is built, caches the replacement bones
 * and linkers.
 */
using System;
using System.Linq;
using pure.scene.asset;
using game.manager;
using pure.utils.color;
using pure.utils.memory;
using UnityEngine;

using Object = UnityEngine.Object;

using pure.scene;
using XLua;

namespace game.ai.entity
{
    [CSharpCallLua, BlackList]
    public abstract class ChildRendererCore : IChildRenderer
    {
        /// <summary>
        /// Selects how the model follows its support bone, both in AttachToBone and on each tick.
        /// </summary>
        public BoneBundleMode   boneMode;
        public string           requireBone;

        GameObject _model;

        public abstract bool IsRendering();

        public abstract ColorMatrix colorTransform { get; set; }

        protected bool instantLoad => (setting & ChildRendererSetting.InstantLoad) != 0;

        /// <summary>
        /// The support fields are reset and filled by LinkBone.
        /// </summary>
        IChildRenderer    _supportRenderer;
        FbxBone_Dll       _supportBone;
        Transform         _supportBoneTransform;
        SteeringSeek      _seeker;

        IBoneLinker[]      _boneLinks;
        FbxBone_Dll[]      _replaceBones;

        /// <summary>
        /// SetParent with false keeps the local values; the same parent is left alone.
        /// </summary>
        void set_transform_parent(Transform self, Transform p)
        {
            if (self.parent == p)
                return;

            self.SetParent(p, false);
        }

        public bool isPhysicSupport => (setting & ChildRendererSetting.Collider) != 0;

        public bool isPhysic { get; set; }

        public int  index { get; set; }

        public string   name { get; set; }

        public string[] support { get; set; }
        public string[] replace { get; set; }

        public ChildRendererSetting  setting { get; set; }

        protected ComplexRenderer parent { get; private set; }

        /// <summary>
        /// The setter caches the model's transform; assigning the current model does nothing.
        /// </summary>
        public GameObject model
        {
            get => _model;

            protected set
            {
                if (_model != value)
                {
                    _model = value;
                    transform = _model != null ? _model.transform : null;
                }
            }
        }

        public GameObject prefab { get; protected set; }

        public virtual bool isOff => model == null;

        /// <summary>
        /// Local position, or zero while there is no model.
        /// </summary>
        Vector3 IChildRenderer.GetPosition()
        {
            return transform ? this.transform.localPosition : Vector3.zero;
        }

        void IChildRenderer.SetPosition(Vector3 val)
        {
            if(transform)
                this.transform.localPosition = val;
        }

        public bool updateLocked{ get; set; }

        /// <summary>
        /// While a supporting sibling has this set, update_transform leaves this model alone and
        /// AttachToBone keeps its current local pose.
        /// </summary>
        public bool stopSupport { get; protected set; }

        public int namehash { get; private set; }

        protected Transform transform { get; private set; }

        protected Transform root { get; private set; }

        protected IModelEntity entity { get; private set; }

        public void Enter(ComplexRenderer p)
        {
            parent = p;
            entity = parent.entity;
            root = p.model.transform;
            visible = true;
            // The hash is the key into the entity's render and shader collections.
            this.namehash = RenderCollection.StringToInt(name);
            OnEnter();
        }

        public virtual void GetMaterials(System.Collections.Generic.List<Material> to){}

        protected virtual void OnEnter(){}

        public bool visible { get; set; }

        void IChildRenderer.Tick(ref ChildContext ctx)
        {
            OnTick(ref ctx);
            // The subclass runs first so placement and bone syncing apply to the model it just
            // built or changed.
            update_transform();
            update_replace();
            update_bonelink();
        }

        protected abstract void OnTick(ref ChildContext ctx);

        void IChildRenderer.LinkBone()
        {
            // Relinking unlocks updates and drops the old support before looking up the new one.
            updateLocked = false;

            _supportBone = null;
            _supportBoneTransform = null;
            _supportRenderer = null;

            if (boneMode == BoneBundleMode.None || string.IsNullOrEmpty(this.requireBone))
                return;

            _supportRenderer = parent.FindSupport(this.requireBone);
            if (_supportRenderer == null)
                return;

            // A bone is only taken from a visible supporter; otherwise the transform stays null
            // and AttachToBone parents to root.
            _supportBone = _supportRenderer.visible ? _supportRenderer.FindBone(this.requireBone) : null;
            // The Unity check also rejects a destroyed bone component.
            _supportBoneTransform = (_supportBone != null && _supportBone) ? _supportBone.transform : null;

            AttachToBone();
        }

        bool IChildRenderer.SupportBone(string bone)
        {
            // A null support list supports no bone.
            return support != null && support.Contains(bone);
        }

        void update_transform()
        {
            if (this.updateLocked)
                return;

            if (_supportRenderer != null && _supportRenderer.stopSupport)
                return;

            if (!transform || boneMode == BoneBundleMode.None)
                return;

            // RotateFree centers on the parent with identity world rotation, Position and
            // Billboard follow the bone in world space, and Transform re-centers under the bone it
            // is parented to.
            switch (boneMode)
            {
                case BoneBundleMode.RotateFree:
                    this.transform.localPosition = Vector3.zero;
                    this.transform.rotation = Quaternion.identity;
                    break;
                case BoneBundleMode.Position:
                    {
                        if (_supportBoneTransform)
                            this.transform.position = _supportBoneTransform.position;
                        else
                            this.transform.localPosition = Vector3.zero;
                        break;
                    }
                case BoneBundleMode.Transform:
                    this.transform.localPosition = Vector3.zero;
                    break;
                case BoneBundleMode.Billboard:
                    {
                        if (_supportBoneTransform)
                            this.transform.position = _supportBoneTransform.position;
                        else
                            this.transform.localPosition = Vector3.zero;

                        update_billboard();
                        break;
                    }
                case BoneBundleMode.Pursuit:
                    {
                        // Pursuit steers toward the bone, or toward the entity's position when
                        // there is no bone.
                        var target = _supportBoneTransform? _supportBoneTransform.position : entity.position;
                        var rotation = entity.orientation;
                        // The seeker is created on the first pursuit tick and started at the
                        // target; AttachToBone drops it, so each re-attach starts a new one.
                        if (_seeker == null)
                        {
                            _seeker = new SteeringSeek(model);
                            _seeker.Start(target);
                        }
                        _seeker.SetTarget(target, rotation);
                        _seeker.Tick(entity.time.time);
                        break;
                    }
                default:
                    // None is filtered out above, so only an unknown mode reaches here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        void update_billboard()
        {
            var cam = SceneCenter.mainCamera;
            if (cam)
            {
                var rotation = cam.transform.rotation;
                // The model's forward is set to the camera's backward vector with the camera's up.
                var forward = cam.transform.forward * -1;
                var upwards = cam.transform.up;
                rotation.SetLookRotation(forward, upwards);
                this.transform.rotation = rotation;
            }
        }

        bool IChildRenderer.onRoot => transform && transform.parent == root;

        protected virtual void RemoveModel()
        {
            // Per-model caches go first, and the parent is notified after the model is cleared.
            _boneLinks = null;
            _seeker = null;

            var go = model;
            model = null;
            Invoke();

            if (go)
                GameObjectPool.Back(go);
        }

        FbxBone_Dll IChildRenderer.FindBone(string bone)
        {
            return model ? GameObjectUtils.FindBone<FbxBone_Dll>(model, bone) : null;
        }

        void update_replace()
        {
            // Replacement runs only for a visible physic child once bones are fetched, and is
            // reapplied every tick.
            if (!isPhysic || !visible || _replaceBones == null)
                return;

            foreach (var b in _replaceBones)
            {
                if (b)
                {
                    // The key is the bone object's name hashed by RoleBone; destroyed or missing
                    // entries are skipped.
                    var hash = RoleBone.Hash(b.name);
                    entity.boneCollection.Replace(hash, b);
                }
            }
        }

        void update_bonelink()
        {
            // Linkers sync with the entity's bone collection every tick while visible.
            if (_boneLinks == null || !visible)
                return;

            foreach (var link in _boneLinks)
                link.Sync(entity.boneCollection);
        }

        protected void FetchComponent(GameObject o)
        {
            if(replace != null && replace.Length > 0)
            {
                // One slot per replace name; names not found leave a null entry.
                _replaceBones = new FbxBone_Dll[replace.Length];
                for (var i = 0; i < _replaceBones.Length; i++)
                    _replaceBones[i] = GameObjectUtils.FindBone<FbxBone_Dll>(o, replace[i]);
            }
            else
            {
                _replaceBones = null;
            }

            _boneLinks = o.GetComponents<IBoneLinker>();
        }

        protected void ClearReplace() { _replaceBones = null; }

        protected void AttachToBone()
        {
            // True when there is no supporter or the supporter is not stopping support; when
            // false, re-parenting keeps the current pose.
            var stopping = _supportRenderer == null || !_supportRenderer.stopSupport;
            if (!transform)
                return;

            // Without a bone, or in None mode, the model sits under root with a reset local pose.
            if (_supportBoneTransform == null || boneMode == BoneBundleMode.None)
            {
                set_transform_parent(transform, root);
                if (stopping)
                {
                    transform.localPosition = Vector3.zero;
                    transform.localEulerAngles = Vector3.zero;
                    transform.localScale = Vector3.one;
                }
                return;
            }

            var biased = boneMode;

            switch (biased)
            {
                case BoneBundleMode.None:
                    break;
                // Transform mode parents directly under the bone so the model inherits its motion.
                case BoneBundleMode.Transform:
                    set_transform_parent(transform, _supportBoneTransform);
                    if (stopping)
                    {
                        transform.localPosition = Vector3.zero;
                        transform.localEulerAngles = Vector3.zero;
                        transform.localScale = Vector3.one;
                    }
                    break;
                case BoneBundleMode.Billboard:
                    // Billboard and Position stay under root and snap to the bone's world
                    // position; Tick keeps them following.
                    set_transform_parent(transform, root);
                    if (stopping)
                        transform.position = _supportBoneTransform.position;
                    update_billboard();
                    break;
                case BoneBundleMode.Position:
                    set_transform_parent(transform, root);
                    if (stopping)
                        transform.position = _supportBoneTransform.position;
                    break;
                case BoneBundleMode.RotateFree:
                    // RotateFree is placed at the entity's position even while support is stopped.
                    set_transform_parent(transform, root);
                    transform.position = entity.position;
                    break;
                case BoneBundleMode.Pursuit:
                    // Pursuit moves to the scene root so it can lag behind, and the seeker is
                    // reset to start fresh on the next tick.
                    transform.position = entity.position;
                    set_transform_parent(transform, SceneCenter.rootTransform);
                    _seeker = null;
                    break;
            }
        }

        public virtual void Exit()
        {
            // The model is removed before the supporter is dropped.
            this.RemoveModel();
            _supportRenderer = null;
        }


        protected void Invoke()
        {
            // Flags the parent so it processes its children again.
            this.parent.childDirty = true;
        }

    }
}
