/*
 * Base for scene entities. It creates the per-entity collections, holds an auxiliary IO object and
 * lazily looked-up data, physic and renderer auxiliaries, and keeps both a world and a local
 * transform. When the navigation layer belongs to a dynamic nav scene, moves and rotations are
 * stored locally and the world position is rebuilt from the nav scene each tick; otherwise local
 * and world match. Tick runs the operation reset, IO, buffs, controller, position sync with AOI
 * insert, auxiliaries and IO flush in that order, then disposes the entity if willDispose is set.
 */
using System;
using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.client;
using game.ai.firefx;
using game.ai.machine;
using game.ai.scenetree;
using game.cam;
using game.lua;
using game.mono;
using game.mono.data;
using game.mono.range;
using game.physic;
using game.scene;
using game.ui;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.utils;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.input;
using pure.utils.mathTools;
using pure.utils.task;
using UnityEngine;
using XLua;

namespace game.ai.entity
{
    public abstract class ModelEntity : ComplexEntity, IModelEntity, IAnimable, IScalable, IBulletLauncher, IMovable, IRotatable, ISceneObject
    {
        public RenderCollection    renderCollection { get; }
        public AnimCollection      animCollection { get; }
        public ShaderCollection    shaderCollection { get; }
        public BuffCollection      buffCollection { get; }
        public HitCollection       hitCollection { get; }
        public BoneCollection      boneCollection { get; }
        public ActionCollection    actionCollection { get; }
        public ThinkCollection     thinkCollection { get; }
        public PropertyCollection  propertyCollection { get; }
        public AttackVOCollection  attackCollection { get; }
        public HitProofCollection  hitProofCollection { get; }
        public AntihitCollection   antiHit { get; }
        public OperationCollection operation { get; }

        public TargetCollection targets { get; set; }

        public AILeading     aiLeader { get; set; }
        public OperateMode   opMode { get; set; }

        public ActionMode  mode { get; set; }
        public EntityType  entityType { get; set; }
        public NpcType     npcType { get; set; }
        public TerrainLayer terrain { get; set; }


        public BuffControlMode buffMode => buffCollection.mode;

        private IAuxIO  _io;

        /// <summary>
        /// The setter ignores the same reference and exits the old IO first, then gives the new one
        /// this entity before Enter. Assigning null turns Tick's null-conditional IO calls into
        /// no-ops.
        /// </summary>
        public IAuxIO io
        {
            get => _io;
            set
            {
                if (ReferenceEquals(_io, value))
                {
                    return;
                }

                if (_io != null)
                {
                    _io.Exit();
                }

                _io = value;
                if (_io != null)
                {
                    _io.SetEntity(this);
                    _io.Enter();
                }
            }
        }


        private Relation _rawRelation;
        private Relation _relation;

        /// <summary>
        /// Writes go to the raw relation, while reads return the effective one, which changes only
        /// in Initialize or update_buff; a relation set after Initialize shows up at the next Tick.
        /// </summary>
        public Relation relation
        {
            get => _relation;
            set => _rawRelation = value;
        }

        public virtual float speed { get; set; }

        public IAoiBlock aoiblock { get; set; }

        public IAoi aoi
        {
            get
            {
                return manager.SceneCenter.aoi;
            }
        }

        public PhysicStatus  physicStatus { get; set; }
        public Movement      movement { get; set; }
        /// <summary>
        /// Cached after the first non-null GetAttach result; a null result is looked up again on
        /// the next read.
        /// </summary>
        public IAux_Data     data => _data ?? (_data = GetAttach<IAux_Data>());
        private IAux_Data    _data;
        public NearbyData    nearbyData { get; set; }

        public Vector3 velocity { get; set; }
        public Vector3 preferVelocity { get; set; }
        public float   maxSpeed { get; set; }
        public int     triangle { get; set; }

        /// <summary>
        /// Setting a new layer looks up its navigator. A dynamic nav scene switches to local
        /// coordinates derived through worldToLocal, while any other case, including no navigator,
        /// makes local equal world.
        /// </summary>
        public short navLayer
        {
            get => _navlayer;
            set
            {
                if (_navlayer == value)
                {
                    return;
                }
                _navlayer = value;
                navScene  = manager.EntityManager.TryGetNavigator(value, out var nav) ? nav : null;
                if (navScene != null && navScene.dynamic)
                {
                    _usingDynamicSpace = true;
                    _localpos          = navScene.worldToLocal.MultiplyPoint(_position);
                    _localrot          = get_local_rotate(_rotate);
                }
                else
                {
                    _usingDynamicSpace = false;
                    _localpos          = _position;
                    _localrot          = _rotate;
                }
            }
        }

        /// <summary>
        /// Returns the world rotation unchanged unless the entity uses a dynamic nav space.
        /// </summary>
        private Quaternion get_local_rotate(Quaternion val)
        {
            if (!_usingDynamicSpace)
            {
                return val;
            }

            // The forward and up axes go through the matrix as direction vectors.
            var m = navScene.worldToLocal;
            return Quaternion.LookRotation(m.MultiplyVector(val * Vector3.forward), m.MultiplyVector(val * Vector3.up));
        }

        public IPhysicScene navScene { get; private set; }
        public RvoData      rvo { get; set; }

        /// <summary>
        /// False once the entity is disposed, or while the data auxiliary is missing or inactive.
        /// </summary>
        public bool active
        {
            get { return !isDisposed && data != null && data.active; }
        }

        /// <summary>
        /// True when this entity is the scene's camera follow target.
        /// </summary>
        public bool isHost
        {
            get { return this == manager.SceneCenter.followTarget; }
        }

        /// <summary>
        /// The world position has no setter; it changes only through MoveTo or the per-tick sync
        /// from the nav scene.
        /// </summary>
        public virtual Vector3 position
        {
            get => _position;
            
        }

        public Vector3 localPosition => _localpos;

        public virtual float     radius { get; set; }
        public float             height { get; set; }
        public IMapIconGenerator mapGenerator { get; set; }

        /// <summary>
        /// Replaced in Initialize by a generator seeded from GetHashCode.
        /// </summary>
        public System.Random randomSeed { get; private set; } = new System.Random();

        public bool interactive { get; set; }
        public bool visible { get; set; }
        public bool focusable { get; set; }
        public bool inView { get; set; }

        public int missionSymbol { get; set; }

        [BlackList]
        public SimpleEvent<TouchEventType> mouseEvent { get; } = new SimpleEvent<TouchEventType>();


        /// <summary>
        /// A value in [0, 1) drawn from randomSeed; HitRunner compares it against the die-away
        /// chance.
        /// </summary>
        public float nextRandom => (float) randomSeed.NextDouble();

        /// <summary>
        /// Starts at -1, so the first assignment of any other layer runs the lookup, while
        /// assigning -1 does nothing.
        /// </summary>
        private short                      _navlayer = -1;

        private Vector3 _position = Vector3.zero;

        /// <summary>
        /// Cached lazily like data; a missing physic auxiliary is looked up again on each read.
        /// </summary>
        public IAuxPhysic physic
        {
            get => _collider ?? (_collider = GetAttach<IAuxPhysic>());
        }

        private IAuxPhysic         _collider;
        private IModelRenderer     _renderer;
        private float              _scale = 1;
        private bool               _usingDynamicSpace;

        /// <summary>
        /// False when no renderer auxiliary is attached.
        /// </summary>
        public bool isRendering
        {
            get
            {
                ensure_renderer();
                return _renderer != null && _renderer.rendering;
            }
        }

        /// <summary>
        /// Caches the renderer auxiliary, and Detach clears the cache when that renderer is
        /// removed.
        /// </summary>
        private void ensure_renderer()
        {
            if (_renderer == null)
            {
                _renderer = GetAttach<IModelRenderer>();
            }
        }

        [BlackList]
        public SceneEntity sceneControl => SceneManager.current;

        [NonSerialized] private Vector3          _localpos;

        /// <summary>
        /// Physic starts with collide and geometry, triangle and mission symbol start at -1, and
        /// visible is on. _io is assigned directly, so the no-op gets no SetEntity or Enter call.
        /// The think and hit collections are attached as auxiliaries, while the others are only
        /// held in properties.
        /// </summary>
        protected ModelEntity()
        {
            physicStatus         = PhysicMode.UseCollide | PhysicMode.UseGeometry;
            triangle             = -1;
            missionSymbol        = -1;
            visible              = true;
            // It starts as the shared no-op.
            _io                  = AuxIO_None.Default;
            targets              = new TargetCollection(this);
            renderCollection     = new RenderCollection();
            animCollection       = new AnimCollection();
            shaderCollection     = new ShaderCollection();
            boneCollection       = new BoneCollection();
            actionCollection     = new ActionCollection();
            operation            = new OperationCollection().Set(this);
            buffCollection       = new BuffCollection().Set(this);
            hitProofCollection   = new HitProofCollection().Set(this);
            attackCollection     = new AttackVOCollection();
            propertyCollection   = new PropertyCollection().Set(this);
            antiHit              = new AntihitCollection(this);
            thinkCollection      = Attach(new ThinkCollection());
            hitCollection        = Attach(new HitCollection());
        
        }

        /// <summary>
        /// Seeds randomSeed from this object's hash code and copies the raw relation into the
        /// effective one, so a relation set before Initialize takes effect here.
        /// </summary>
        public override void Initialize()
        {
            var seed = this.GetHashCode();
            randomSeed = new System.Random(seed);
            _relation =  _rawRelation;
        }

        /// <summary>
        /// A null, inactive or disposing target gets no relation. Otherwise the IAux_Relation
        /// auxiliary decides, giving 0 when there is none, and Safe terrain on either side strips
        /// the Enemy bit, so an Enemy-only result becomes 0.
        /// </summary>
        public Relation GetRelationTo(IModelEntity target)
        {
            if (target == null || !target.active || target.willDispose)
            {
                return 0;
            }

            var result = (Relation) 0;
            var aux    = GetAttach<IAux_Relation>();
            if (aux != null)
            {
                result = aux.GetRalationTo(target);
            }

            if ((terrain & TerrainLayer.Safe) != 0 || (target.terrain & TerrainLayer.Safe) != 0)
            {
                result &= ~Relation.Enemy;
            }

            return result;
        }

        public virtual void OnInitialized()
        {
        }

        /// <summary>
        /// Yaw of the rotation in nav-space coordinates.
        /// </summary>
        public float localOrient => _localrot.eulerAngles.y;

        public Quaternion rotate
        {
            get { return _rotate; }
            // Setting a different rotation also refreshes the cached yaw and the local rotation.
            set
            {
                if (_rotate != value)
                {
                    _rotate      = value;
                    _orientation = _rotate.eulerAngles.y;
                    _localrot    = get_local_rotate(value);
                }
            }
        }

        private float      _orientation;

        public float orientation
        {
            get => _orientation;
            // Changes under 0.001 degrees are ignored. The stored value keeps what was given, but
            // the rotation uses it wrapped to [0, 360): setting 370 stores 370 and builds Euler(0,
            // 10, 0), while 360 wraps to 0 and gives identity.
            set
            {
                if (Mathf.Abs(_orientation - value) < 0.001f)
                {
                    return;
                }

                _orientation = value;
                value        = Mathf.Repeat(value, 360.0f);
                _rotate      = Math.Abs(value) < 0.00001f ? Quaternion.identity : Quaternion.Euler(0, value, 0);
                _localrot    = get_local_rotate(_rotate);
            }
        }

        private Quaternion _rotate;

        private Quaternion _localrot;

        public float scale
        {
            get => _scale;
            // Changes of 0.0001 or less are ignored.
            set
            {
                if (Math.Abs(_scale - value) > 0.0001f)
                {
                    _scale = value;
                }
            }
        }

        /// <summary>
        /// Buffs update before the controller so it sees the current effective relation, and the
        /// rest is skipped if the entity is disposed during the controller update. Position sync
        /// and AOI insert come before the auxiliaries, the IO flush follows them, and a pending
        /// willDispose is carried out last.
        /// </summary>
        public override void Tick(double now)
        {
            operation.time = time;
            operation.Clear();
            _io?.Tick(now);
            update_buff();
            UpdateController(now);
            if (isDisposed)
            {
                return;
            }

            update_renderer();
            UpdateAuxiliary(now);
            _io?.Flush();
            if (willDispose)
            {
                Dispose();
            }
        }

        /// <summary>
        /// A nonzero buff relation overrides the raw one, and when the buffs give 0 the raw
        /// relation is restored.
        /// </summary>
        private void update_buff()
        {
            buffCollection.Update();
            _relation = buffCollection.relation != 0 ? buffCollection.relation : _rawRelation;
        }
 
        /// <summary>
        /// The same position is skipped because it gives no direction.
        /// </summary>
        public void LookAt(Vector3 pos)
        {
            if (pos == position)
            {
                return;
            }

            orientation = (pos - position).CalcOrientation();
        }

        public void LookAt(IMovable target)
        {
            LookAt(target.position);
        }

        /// <summary>
        /// Reinserts into the AOI only when the position changed since the last clear, then clears
        /// the flags for the next frame.
        /// </summary>
        private void update_renderer()
        {
            ensure_renderer();
            updata_local_position();
            if (_invalidCache.Contains(InvalidateType.Position) && aoi != null)
            {
                aoi.Insert(this);
            }

            _invalidCache.Clear();
        }

        /// <summary>
        /// In a dynamic nav space the scene may move, so the world position is rebuilt from the
        /// local one every tick and flagged when it differs.
        /// </summary>
        private void updata_local_position()
        {
            if (!_usingDynamicSpace)
            {
                return;
            }

            var pos = navScene.localToWorld.MultiplyPoint(_localpos);
            if (pos == _position)
            {
                return;
            }

            _position = pos;
            _invalidCache.Add(InvalidateType.Position);
        }

        /// <summary>
        /// Clears the cached renderer when it is the one being removed, so the next lookup finds a
        /// current one.
        /// </summary>
        public override T Detach<T>(T aux)
        {
            if ((aux as IModelRenderer) == _renderer)
            {
                _renderer = null;
            }

            return base.Detach(aux);
        }

        private InvalidateCache _invalidCache;

        /// <summary>
        /// Coordinates are local to the nav scene when it is dynamic and world coordinates
        /// otherwise. NaN is logged and rejected, an unchanged local or world result is a no-op,
        /// and a real move flags Position for the AOI update in the next Tick.
        /// </summary>
        public void MoveTo(Vector3 coords)
        {
            if (VectorMath.IsNaN(coords))
            {
                GlobalLogger.Error($"can not set position {coords} to {name}");
                return;
            }

            if (_localpos == coords)
            {
                return;
            }

            _localpos = coords;
            var pos = _usingDynamicSpace ? navScene.localToWorld.MultiplyPoint(_localpos) : _localpos;
            if (pos == _position)
            {
                return;
            }

            _position = pos;

            _invalidCache.Add(InvalidateType.Position);
        }

        /// <summary>
        /// Planar distance from ToVec2 minus both radii, floored at 0: centres 5 apart with radii 1
        /// and 1.5 give 2.5, and centres 2 apart give 0.
        /// </summary>
        public float DistanceTo(IMovable tgt)
        {
            if (tgt == this)
            {
                return 0;
            }

            var d = (tgt.position - position).ToVec2().magnitude;
            d -= (tgt.radius + radius);
            if (d < 0)
            {
                d = 0;
            }

            return d;
        }

        /// <summary>
        /// Returns default when no renderer is attached.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            ensure_renderer();
            if (_renderer == null)
            {
                return default(T);
            }

            return _renderer.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Returns an empty array when no renderer is attached.
        /// </summary>
        public IList<T> GetComponentsInChildren<T>()
        {
            ensure_renderer();
            if (_renderer == null)
            {
                return new T[0];
            }

            return _renderer.GetComponentsInChildren<T>();
        }

        private void call_luadispose()
        {
            BridgeCallLua.Dispose(this);
        }

        /// <summary>
        /// Lua cleanup runs only when disposing is true; the scene references, camera follower, AOI
        /// block and map entry are cleared either way, and the AOI removal locks on the block
        /// object.
        /// </summary>
        private void dispose_self(bool disposing)
        {
            if (disposing)
            {
                call_luadispose();
            }

            if (manager.SceneCenter.followTarget == this)
            {
                manager.SceneCenter.followTarget = null;
            }

            if (manager.EntityManager.entityUnderMouse == this)
            {
                manager.EntityManager.entityUnderMouse = null;
            }

            if (manager.SceneCenter.camCtrl != null)
            {
                manager.SceneCenter.camCtrl.RemoveFollower(this);
            }

            if (aoiblock != null)
            {
                lock (aoiblock)
                {
                    aoiblock.Remove(this);
                }
            }

            MapManager.Remove(this);
        }

        /// <summary>
        /// Clears this entity's scene links before the base class disposes.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            dispose_self(disposing);
            base.DoDispose(disposing);
        }
    }
}
