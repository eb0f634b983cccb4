/*
 * Base renderer that mirrors a model entity's state onto a Unity GameObject. Enter attaches a
 * renderability auxiliary and registers with the scene-life main-thread ticker. Each tick then
 * syncs visibility, transform, renderer enabling, bones and the selection highlight, and finally
 * calls the subclass's OnTick. Visibility, alpha and scale feed a dirty flag, so renderer
 * components are toggled only when something relevant changed. Components under the model are
 * cached, and OnModelChanged clears that cache. Exit marks the renderer for teardown, and a
 * _disposed guard keeps OnExit to one run.
 */
using System;
using System.Collections.Generic;
using game.manager;
using game.mono.data;
using pure.assetdb;
using pure.stateMachine;
using pure.ticker;
using pure.utils.color;
using pure.utils.input;
using pure.utils.material;
using pure.physic;
using pure.scene.asset;
using pure.utils;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.database;
using UnityEngine;

namespace game.ai.entity
{
    public abstract class RendererCore : IModelRenderer, ITicker
    {
        private const float EPSILON    = 0.0001f;
        /// <summary>
        /// When nonzero, yaw is passed through VectorMath.LimitAngle with angleOffset before it is
        /// applied.
        /// </summary>
        public        int   supportAngle;
        public        int   angleOffset;
        /// <summary>
        /// With mirror set, X scale is flipped while the entity faces within half of mirrorSector
        /// degrees of world left.
        /// </summary>
        public        bool  mirror;
        public        float mirrorSector;
        /// <summary>
        /// Lift added to the drawn Y position while facing the camera.
        /// </summary>
        public        float faceCameraOffsetY = 0.1f;

        private bool            _face;
        private GameObject      _model;
        private bool            _exit;
        private IRendererModifier[] _modifier;
        private bool            _disposed;
        private bool            _visible   = true;
        private float           _alpha     = 1f;
        private bool            _inview;
        private bool            _active    = true;
        /// <summary>
        /// Raised by any input that can change which renderers are enabled, and cleared once
        /// SetRenderEnable has run.
        /// </summary>
        private bool            _renderDirty = true;
        private Transform       _transform;
        private Quaternion      _rotate;
        private Quaternion      _renderRotate;
        private Vector3         _position  = Vector3.zero;
        private Vector3         _scale     = Vector3.one;
        /// <summary>
        /// Velocity state that SmoothDamp carries from one call to the next.
        /// </summary>
        private Vector3         _velocity;

        private readonly ComponentCache _componentCache = new ComponentCache();

        public bool faceCamera
        {
            get => _face;
            set
            {
                _face = value;
                if (_transform)
                {
                    // Facing the camera applies the camera rotation on top of the entity rotation.
                    _transform.rotation = _face ? SceneCenter.cameraRotate * _rotate : _rotate;
                }
            }
        }

        public GameObject model
        {
            get => _model;
            protected set
            {
                // Assigning the same model does nothing. A new model is activated, and its
                // instance id becomes the entity's runtimeId.
                if (_model == value)
                {
                    return;
                }

                _model = value;

                if (_model)
                {
                    GameObjectUtils.SetActive(_model, true);
                    update_runtime_id();
                }

                _renderDirty = true;
            }
        }

        public bool visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible     = value;
                    _renderDirty = true;
                }
            }
        }

        public float alpha
        {
            get => _alpha;
            set
            {
                if (Math.Abs(_alpha - value) > EPSILON)
                {
                    _alpha       = value;
                    _renderDirty = true;
                }
            }
        }

        protected virtual void SetRenderEnable(bool val)
        {
            var r = GetComponentsInChildren<Renderer>();
            for (var i = 0; i < r.Count; i++) r[i].enabled = val;
        }

        private void update_renderer()
        {
            if (!_model)
            {
                return;
            }

            // Renderers are enabled only with visible set, alpha above 0 and a nonzero scale. For
            // example, alpha 0 turns every renderer off even while visible.
            var active = _visible && _alpha > 0 && _scale.sqrMagnitude > 0;
            if (active != _active)
            {
                _active      = active;
                _renderDirty = true;
            }

            if (!_renderDirty)
            {
                return;
            }

            _renderDirty = false;
            SetRenderEnable(active);
        }

        public ColorMatrix colorTransform { get; set; }

        protected Transform transform
        {
            get => _transform;
            set
            {
                _transform = value;
                if (_transform)
                {
                    _position = _transform.position;
                    _rotate = _transform.rotation;
                    // A rotation with all-zero euler angles is replaced by the explicit identity
                    // (0,0,0,1).
                    if (_rotate.eulerAngles == Vector3.zero)
                    {
                        _rotate = new Quaternion(0, 0, 0, 1);
                    }

                    _renderRotate = _rotate;
                    if (_face)
                    {
                        _transform.rotation = SceneCenter.cameraRotate * _rotate;
                    }
                }
            }
        }

        public IModelEntity entity { get; private set; }

        protected void OnModelChanged()
        {
            // The cache is cleared first, so later lookups read the new model's components.
            _componentCache.Clear();
            notify_watcher();

            // Modifiers under the new model receive the entity here and draw the selection state
            // in update_selection.
            _modifier = model ? model.GetComponentsInChildren<IRendererModifier>() : null;
            if (_modifier != null)
            {
                foreach (var m in _modifier) m.SetEntity(entity);
            }
        }

        private void notify_watcher()
        {
            if (entity == null)
            {
                return;
            }

            if (!model)
            {
                return;
            }

            // The pooled list is disposed when the using block ends.
            using (RecycleListVO<IEntityWatcher> ts = default)
            {
                model.GetComponentsInChildren<IEntityWatcher>(ts.list);
                foreach (var w in ts.list) w.OnEntityAwake(entity);
            }
        }

        void IAuxiliary.SetEntity(IEntity val)
        {
            entity = (IModelEntity)val;
            update_runtime_id();
        }

        void IAuxiliary.Enter()
        {
            notify_watcher();
            // Watchers see the entity first, then the renderability auxiliary is attached and the
            // subclass hook runs. Ticking starts last.
            entity.Attach(new Aux_Renderbility());
            OnEnter();
            GameTicker.mainThreadSceneLife.Add(this);
        }

        protected virtual void OnEnter()
        {
        }

        void ITicker.Tick(double now)
        {
            // Once Exit has been requested, a tick only finishes teardown.
            if (_exit)
            {
                do_exit();
                return;
            }

            update_inview();
            update_transform();
            update_renderer();
            update_bone();
            update_selection();
            OnTick();
        }

        protected abstract void OnTick();

        private void update_runtime_id()
        {
            if (!_model)
            {
                return;
            }

            if (entity == null)
            {
                return;
            }

            // runtimeId follows the model's Unity instance id. It is set by whichever of model or
            // entity arrives second.
            entity.runtimeId = _model.GetInstanceID();
        }

        private void update_inview()
        {
            // The entity's visible and inView flags override the local ones whenever either
            // differs.
            if (entity.visible != _visible || entity.inView != _inview)
            {
                _visible     = entity.visible;
                _inview      = entity.inView;
                _renderDirty = true;
            }
        }

        private void update_orient()
        {
            try
            {
                var src = entity.rotate;

                if (supportAngle != 0)
                {
                    var ea = src.eulerAngles;
                    ea.y = VectorMath.LimitAngle(ea.y, supportAngle, angleOffset);
                    src  = Quaternion.Euler(ea);
                }

                _rotate = src;
                if (_rotate.eulerAngles == Vector3.zero)
                {
                    _rotate = Quaternion.identity;
                }
            }
            catch (Exception e)
            {
                // A failure reading the rotation is logged with the entity name, and the previous
                // _rotate is kept.
                GlobalLogger.Error($"{entity.name}, {e}");
            }
        }

        private void update_selection()
        {
            if (_modifier == null)
            {
                return;
            }

            // Selection is drawn only in relation to the followed entity, and not for the followed
            // entity itself.
            if (SceneCenter.followTarget is not IModelEntity followed)
            {
                return;
            }

            if (ReferenceEquals(followed, entity))
            {
                return;
            }

            var targets  = followed.targets;
            var focus    = targets.GetSlot(TargetType.HostFocus);
            var target   = targets.GetSlot(TargetType.Current);
            // Of the focus and current slots, the one set more recently wins, and an empty slot
            // (id 0) counts as time 0. For example, focus time 5 and current time 8 picks current.
            var fps      = focus.id != 0 ? focus.time : 0;
            var tgt      = target.id != 0 ? target.time : 0;
            var last     = fps > tgt ? focus : target;
            var lastHit  = last.entity;

            // fi marks this entity as the live focus target and si as the live current target.
            // Both are false when the chosen slot's entity is dead or is another entity.
            var fi = last.id == focus.id && ReferenceEquals(entity, lastHit) &&
                     lastHit.mode != ActionMode.Dead;
            var si = last.id == target.id && ReferenceEquals(entity, lastHit)
                                          && lastHit.mode != ActionMode.Dead;

            foreach (var m in _modifier) m.Draw(this, fi, si);
        }

        private void update_transform()
        {
            update_orient();

            var pos   = entity.position;
            var scale = entity.scale;

            if (!_transform)
            {
                return;
            }

            // Above 30 fps the position snaps to the entity. Otherwise it is smoothed.
            if (_position != pos)
            {
                if (GameTicker.frameRate > 30)
                {
                    _position = pos;
                }
                else
                {
                    var jump = pos - _position;
                    // A jump longer than 10 units snaps instead of smoothing.
                    if (jump.magnitude > 10)
                    {
                        _position = pos;
                    }

                    var smooth   = GameTicker.moveSmooth;
                    var maxSpeed = GameTicker.moveMaxSpeed;
                    var dist = _position - pos;
                    var speed = dist.magnitude;
                    // The SmoothDamp step is clamped to the remaining distance, so the drawn
                    // position cannot pass the target.
                    var vec = Vector3.SmoothDamp(_position, pos, ref _velocity, smooth, maxSpeed, Time.deltaTime) -
                              _position;
                    _position += Vector3.ClampMagnitude(vec, speed);
                    
                }

                var rpos = _position;
                if (faceCamera)
                {
                    rpos.y += faceCameraOffsetY;
                }

                _transform.position          = rpos;
                // renderPos records the drawn position, including the face-camera lift.
                entity.renderCollection.renderPos = rpos;
            }

            var srcScale = Vector3.one * scale;
            if (mirror) // 若镜像
            {
                // For example, with mirrorSector 90, any heading whose forward lies within 45
                // degrees of Vector3.left flips X.
                var direct = Mathf.Repeat(entity.orientation, 360);
                if (Vector3.Angle(Vector3.left, VectorMath.Rotate(Vector3.forward, direct)) <
                    mirrorSector * 0.5f)
                {
                    srcScale.x *= -1;
                }
            }

            // A scale change, including a mirror flip, marks the renderers dirty because zero
            // scale disables them.
            if (srcScale != _scale)
            {
                _scale = srcScale;

                _transform.localScale = srcScale;
                _renderDirty  = true;
            }

            // The rotation is written when _rotate changes, and on every tick while facing the
            // camera, so camera turns are followed.
            if (_renderRotate != _rotate || faceCamera)
            {
                var cr = _rotate;
                if (faceCamera)
                {
                    cr = SceneCenter.cameraRotate * cr;
                }

                _transform.rotation = cr;
                _renderRotate       = _rotate;
            }

            // The main bone slot uses the smoothed position, not the entity's raw position.
            entity.boneCollection.main = new BoneSlot
            {
                scale    = _scale,
                rotate   = _renderRotate,
                position = _position
            };
        }

        public virtual GameObject GetPrefab(int bone) => null;

        private void update_bone()
        {
            // Bones come through the component cache on every tick.
            var bl = GetComponentsInChildren<FbxBone_Dll>();
            entity.boneCollection.Update(bl);
        }

        public virtual void GetMaterials(List<Material> to)
        {
        }

        public T GetComponentInChildren<T>()
        {
            return !model ? default : _componentCache.Get<T>(model);
        }

        public IList<T> GetComponentsInChildren<T>()
        {
            // Without a model, an empty shared buffer is returned.
            return !model ? ZeroBuffer<T>.Buffer : _componentCache.GetList<T>(model);
        }

        protected virtual void OnExit()
        {
            if (_model)
            {
                _model.Back();
                _transform = null;
            }
            GameTicker.mainThreadSceneLife.Remove(this);
        }

        public virtual IChildRenderer GetChildByName(string name) => null;

        public virtual IChildRenderer GetChild(int namehash) => null;

        public virtual bool rendering => _inview && _active;

        private void do_exit()
        {
            // Teardown runs once, even though Exit calls do_exit and later ticks may call it
            // again.
            if (_disposed)
            {
                return;
            }

            OnExit();
            _disposed = true;
        }

        void IAuxiliary.Exit()
        {
            // Setting _exit first routes every later tick straight to do_exit.
            _exit = true;
            do_exit();
        }
    }
}
