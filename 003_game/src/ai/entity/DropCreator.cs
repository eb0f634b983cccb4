/*
 * Spawns a drop entity from an IDropData and defines the auxiliary used by interactive drops.
 * DropCreator does nothing until Start registers it with the main-thread ticker. Each Tick then
 * advances one coroutine that loads the prefab, waits for the begin time, builds a LuaEntity from
 * a pooled object and moves it from the source point to the destination. The coroutine then
 * attaches auxiliaries, label, effects, skin and map icon, and the creator unregisters itself. The
 * coroutine stops early whenever the drop is reported as picked.
 */
using System;
using game.ai.auxliliary;
using game.lua;
using game.manager;
using game.mono.avatar;
using game.mono.data;
using game.physic;
using game.ui;
using pure.assetdb;
using pure.physic;
using pure.scene.asset;
using pure.stateMachine;
using pure.ticker;
using pure.utils.color;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.entity
{
    /// <summary>
    /// Auxiliary for interactive drops. It sets physics and nearby data on entry, follows the
    /// dropper every tick, and removes the map icon and bone effect on exit. It answers Ally to any
    /// target and takes no damage, pushes or hit-fly.
    /// </summary>
    public class Aux_InteractiveDrop : IAux_Data, IAuxInternalTick
    {
        #region properties

        /// <summary>
        /// Slot key of the dropper bone that the drop follows, hashed once.
        /// </summary>
        static readonly int BONE = "Hud".GetHashCode();

        private DropData_Dll _data;

        int IAux_Data.careerId => 0;

        public IModelEntity entity { get; private set; }

        /// <summary>
        /// Looked up again on Enter and on every Tick, so a dropper that no longer exists is found
        /// as null.
        /// </summary>
        public long dropperId { get; }
        public long dropId { get; }
        #endregion

        public Aux_InteractiveDrop(DropData_Dll data, IDropData source)
        {
            _data = data;
            dropId = source.id;
            dropperId = source.dropper;
        }

        #region override

        void IAuxiliary.SetEntity(IEntity en)
        {
            entity = (IModelEntity) en;
        }

        void IAuxiliary.Enter()
        {
            // physicStatus is read, changed and assigned back as a whole.
            var value = entity.physicStatus;
            value.useGravity = _data.useGravity;
            value.useCollide = _data.useCollide;
            entity.physicStatus = value;

            entity.nearbyData = _data.nearbyData;
            entity.interactive = true;

            var dropper = EntityManager.Find<IModelEntity>(dropperId);
            // Copies the dropper's navigation layer, or uses layer 0 when the dropper can't be
            // found.
            entity.navLayer = dropper == null ? (short) 0 : dropper.navLayer;
        }

        void ITicker.Tick(double now)
        {
            var host = EntityManager.Find<IModelEntity>(dropperId);
            if (host == null)
                return; //这里的null，可能是因为角色对象消失了但却没有判断空（如不死的蝙蝠脚下的轮子）

            // Moves the drop to the dropper's Hud bone every tick, so it travels with the dropper.
            var bone = host.boneCollection.GetSlot(BONE);
            entity.MoveTo(bone.position);
        }

        void IAuxiliary.Exit()
        {
            // Pairs with the MapManager.Add in drop_process for prefabs with a map icon generator.
            MapManager.Remove(entity);

            // The Unity bool check skips this when the data component is already destroyed.
            // Clearing the bone prefab drops the effect set in drop_process.
            if (_data)
            {
                var bone = _data.GetComponent<FbxBone_Dll>();
                if (bone)
                    bone.prefab = null;
            }
        }

        #region IAux_Relation

        Relation IAux_Relation.GetRalationTo(IModelEntity target)
        {
            return Relation.Ally;
        }

        #endregion

        #region IAux_Data

        void IAux_Data.SetModeTime(ActionMode m, double time)
        {
        }

        double IAux_Data.GetModeTime(ActionMode m)
        {
            return 0;
        }

        bool IAux_Data.active => true;

        bool IAux_Data.canPush => false;

        bool IAux_Data.canHitFly => false;

        bool IAux_Data.showBloodFly => false;

        HitMode IAux_Data.hitMode => HitMode.NoDamage;

        AssistData IAux_Data.assist => null;

        float IAux_Data.dieAwayPossibility => 0f;
        int IAux_Data.pathFindLoopAdd => 0;

        void IAux_Data.EnterAttack()
        {
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Builds one drop entity over several frames from copied drop data fields.
    /// </summary>
    public class DropCreator : ITicker
    {
        //字段
        private long _id;
        private readonly string _text;
        private readonly Color _color;
        private GameObject _prefab;

        private readonly Vector3 _src;
        private readonly Vector3 _dst;

        private readonly drop_type _dropType;

        private readonly double _begtime;

        private System.Collections.IEnumerator _process;

        private readonly IDropData _source;

        internal DropCreator(IDropData data)
        {
            _source = data;
            _id = data.id;
            _text = data.text;
            _src = data.src;
            _dst = data.dst;
            _begtime = data.begtime;
            _color = ColorUtils.Html2Color(data.color);
            _process = load_process(data.prefab);
            _dropType = (drop_type) data.dropType;
        }

        /// <summary>
        /// Must be called after construction, because loading only starts once the ticker calls
        /// Tick.
        /// </summary>
        internal void Start()
        {
            EntityManager.mainThread.Add(this);
        }

        #region ITicker

        public void Tick(double now)
        {
            // Returns while the coroutine has steps left. When it ends, or is null, the creator
            // leaves the ticker for good.
            if (_process != null && _process.MoveNext())
                return;

            EntityManager.mainThread.Remove(this);
        }

        #endregion

        /// <summary>
        /// Yields one frame per loader step. If no prefab comes back, nothing is spawned; otherwise
        /// the drop steps run inside this same coroutine.
        /// </summary>
        private System.Collections.IEnumerator load_process(string file)
        {
            var loader = new PrefabLoader();
            var e = loader.Load(file);
            while (e.MoveNext())
                yield return null;
            if (!loader.prefab)
                yield break;

            _prefab = loader.prefab;

            e = drop_process();
            while (e.MoveNext())
                yield return null;
        }

        private System.Collections.IEnumerator drop_process()
        {
            double now;
            // Waits frame by frame until system time passes the begin time. If the drop is picked
            // while waiting, it is never spawned. After the loop, now holds the first time seen
            // past the begin time.
            while (true)
            {
                now = BridgeCallLua.GetSystemTime();
                if (now > _begtime)
                    break;

                if (_source.isPicked())
                    yield break;
                yield return null;
            }

            var o = GameObjectPool.Get(_prefab);
            if (!o)
                yield break;
            // Kept inactive while it is configured, and activated only after the collider size is
            // read.
            GameObjectUtils.SetActive(o, false);

            var bone = o.GetComponent<FbxBone_Dll>();
            if (bone)
            {
                // The bone effect is switched off here and is switched back on near the end only
                // when the setting has an effect prefab.
                bone.enabled = false;
                bone.prefab = null;
            }

            var root = SceneCenter.root ? SceneCenter.root.transform : null;
            o.transform.SetParent(root, false);

            var setting = o.GetComponent<DropData_Dll>();
            // The object goes back to the pool if it lacks a DropData_Dll or the drop is picked by
            // now. At this point no entity exists yet, so nothing else needs undoing.
            if (!setting)
            {
                GameObjectPool.Back(o);
                yield break;
            }

            if (_source.isPicked())
            {
                GameObjectPool.Back(o);
                yield break;
            }

            var en = new LuaEntity
            {
                physicStatus = PhysicMode.UseGeometry | PhysicMode.UseCollide,
                id = _id,
                entityType = EntityType.Drop,
                nearbyData = setting.nearbyData,
            };
            en.time = GameTicker.GetTime();
            IModelRenderer renderer;
            var factory = o.GetComponent<IRendererFactory>();

            // Uses the prefab's own renderer factory when it has one; otherwise it uses a single
            // renderer that clears the object on dispose.
            renderer = factory != null ? factory.Create(o, true) : new SingleRenderer(o) { clearObjectAsDisposed = true };
            en.Attach(renderer);

            //位置
            en.MoveTo(_src);
            o.transform.position = _src;

            //碰撞体
            get_collide(o, out var r, out var h);
            en.radius = r;
            en.height = h;
            GameObjectUtils.SetActive(o, true);

            // From here on the entity is registered, and later aborts go through the entity's
            // disposal flag instead of GameObjectPool.Back.
            EntityManager.Add(en);

            //权重
            IDropCurve curve = null;
            switch (_dropType)
            {
                case drop_type.Normal:
                {
                    // The curve plays only if spawning happens less than 10 GetSystemTime units
                    // after the begin time. For example, with begtime 100, now 105 animates, while
                    // now 115 jumps straight to the destination.
                    if (now - _begtime < 10)
                    {
                        curve = o.GetComponent<IDropCurve>();
                        
                        // Each curve step stops the coroutine if the drop was picked, first
                        // marking the entity for disposal, or if the entity was disposed
                        // elsewhere.
                        var e = curve.Drop(en, _source);
                        while (e.MoveNext())
                        {
                            if (_source.isPicked())
                            {
                                en.MarkWillDispose();
                                yield break;
                            }
                            if (en.willDispose) yield break;
                            yield return null;
                        }
                    }
                    else
                    {
                        en.MoveTo(_dst);
                    }

                    if (en.willDispose) yield break;

                    en.time = GameTicker.GetTime();
                    en.Attach(new Aux_Physic()).ChangeModel(o);
                    en.mode = ActionMode.Idle;
                    en.Attach(new Aux_Drop(setting, _source));
                }
                    break;
                // Interactive drops skip the curve and get Aux_InteractiveDrop, which then follows
                // the dropper's bone.
                case drop_type.Interactive:
                {
                    en.Attach(new Aux_Physic()).ChangeModel(o);
                    en.mode = ActionMode.Idle;
                    en.Attach(new Aux_InteractiveDrop(setting, _source)); // 互动掉落物
                }
                    break;
                default:
                    // An unknown dropType throws inside the coroutine, on the Tick that reaches
                    // this point.
                    throw new ArgumentOutOfRangeException();
            }

            en.MoveTo(_dst);
            o.transform.position = _dst;

            //字体
            if (!string.IsNullOrEmpty(_text) && setting.label)
                en.Attach(new SimpleLabel(setting.label, _text, _color));

            //特效
            if (setting.effectPrefab && bone)
            {
                bone.prefab = setting.effectPrefab;
                bone.enabled = true;
            }

            //皮肤
            setting.effects.Clear();
            // The effects list was just emptied, so only the effects the builder adds for this
            // drop's variant get played.
            var variant = new SkinVariantBuilder
            {
                obj = o,
                variant = _source.variant,
                effects = setting.effects,
            };
            variant.Execute();
            setting.effects.Play();

            //卖出状态
            var mod = o.GetComponent<IDropModifier>();
            if (mod != null)
                mod.Modify(en, _source, o);

            //地图图标
            var map = o.GetComponent<IMapIconGenerator>();
            if (map != null)
            {
                en.mapGenerator = map;
                MapManager.Add(en);
            }
        }

        #region helper function

        /// <summary>
        /// The integer dropType from the drop data maps by value: 0 is Normal and 1 is Interactive.
        /// </summary>
        private enum drop_type
        {
            Normal,
            Interactive
        }

        #region for 3d collider

        /// <summary>
        /// Uses the world bounds of the first collider on the object or its children. Radius is
        /// half the larger horizontal extent and height is the vertical extent; for example, size
        /// (1, 2, 0.6) gives r 0.5 and h 2. Without a collider, h is 2 and r is 0.2.
        /// </summary>
        private static void get_collide(GameObject o, out float r, out float h)
        {
            var collider = o.GetComponentInChildren<Collider>();
            if (collider)
            {
                var bounds = collider.bounds;
                var size = bounds.size;
                r = Mathf.Max(size.x, size.z) * .5f;
                h = size.y;
                return;
            }

            h = 2;
            r = 0.2f;
        }

        #endregion

        #endregion
    }
}
