/*
 * Turns Lua-described hit numbers into floating text over a target entity. FlyTextManager.Fly
 * resolves the two entity ids and checks that both are alive and that the target shows such text.
 * It then hands a FlyTextUnit to the target's Aux_FlyText, which starts at most one unit per
 * interval and queues the rest. A started FlyTextUnit registers with the main-thread ticker and
 * steps one coroutine per tick: it loads the style and content prefabs, fills in the values, then
 * moves, scales and fades the text along the style's curves. The Lua table travels with the unit,
 * and each path that ends a unit returns its pooled objects and disposes the table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.ai.entity;
using game.manager;
using game.mediator;
using game.mono.data;
using game.physic;
using game.ui;
using pure.utils.debug;
using XLua;
using pure.assetdb;
using pure.database;
using pure.lua;
using pure.stateMachine;
using pure.ticker;
using pure.ui;
using pure.utils;
using pure.utils.mathTools;
using pure.utils.memory;
using Object = UnityEngine.Object;

namespace game.ui
{
    /// <summary>
    /// Per-target throttle attached to the victim entity that spaces text starts by
    /// FlyTextManager.interval. With an interval of 0.1, a unit arriving at 5.00 starts at once and
    /// sets _flytime to 5.10. A unit arriving at 5.05 waits in the queue until a tick with now past
    /// 5.10, say 5.11, starts it and sets _flytime to 5.21.
    /// </summary>
    public class Aux_FlyText : IAuxInternalTick
    {
        private Queue<FlyTextUnit> _units   = new Queue<FlyTextUnit>();
        private IModelEntity       _entity  ;
        private double             _flytime ;
        
        public void SetEntity(IEntity v)
        {
            // The cast requires the attached entity to be an IModelEntity; any other entity type
            // throws an invalid cast here.
            _entity = (IModelEntity) v;
        }

        public void Fly(FlyTextUnit u)
        {
            // When ten units are waiting, the oldest is started at once regardless of the
            // interval, so the queue never grows past ten.
            if (_units.Count == 10) {
                _units.Dequeue().Start();
            }

            // Fly reads the entity's own clock, while Tick uses the now it is given; both are
            // compared against the same _flytime.
            double now = _entity.time.time;
            if (now > _flytime) {
                _flytime = now + FlyTextManager.interval;
                u.Start();
            } else {
                _units.Enqueue(u);
            }
        }

        public void Enter(){}

        public void Exit(){}

        public void Tick(double now)
        {
            if (_units.Count == 0) {
                return;
            }

            // Once the target is dead, every queued unit is started together instead of one per
            // interval.
            if (_entity.mode == ActionMode.Dead) {
                while (_units.Count > 0) {
                    _units.Dequeue().Start();
                }
                return;
            }
            
            // Only one queued unit starts per tick, and only after the interval since the last
            // start has passed.
            if (now > _flytime) {
                _flytime = now + FlyTextManager.interval;
                _units.Dequeue().Start();
            }
        }
    }
    
    /// <summary>
    /// Lua-facing entry point; sideA is the entity the text flies away from and sideB the entity it
    /// floats over.
    /// </summary>
    [LuaCallCSharp]
    [LuaNameSpace]
    static public class FlyTextManager
    {
        /// <summary>
        /// Seconds between text starts on one target; it applies to the next start computed by any
        /// Aux_FlyText once Lua changes it.
        /// </summary>
        static public float interval { get; private set; } = 0.1f;

        [LuaNameSpace]
        static public void Fly(long sideA, long sideB, LuaTable tb)
        {
            var a = EntityManager.Find<IModelEntity>(sideA);
            var b = EntityManager.Find<IModelEntity>(sideB);
            do_fly(a, b, tb);
        }

        [LuaNameSpace]
        static public void SetInterval(float v)
        {
            interval = v;
        }

        static bool ok_fly(IEntity e)
        {
            return e != null && !e.willDispose;
        }

        /// <summary>
        /// Takes ownership of tb: every return that does not hand it on to a FlyTextUnit disposes
        /// it, unless tb is already null.
        /// </summary>
        static private void do_fly(IModelEntity a, IModelEntity b, LuaTable tb)
        {
            a = a != null && ok_fly(a) ? a : null;
            b = b != null && ok_fly(b) ? b : null;
            if (a == null || b == null) {
                tb?.Dispose();
                return;
            }
            
            if (tb == null) {
                return;
            }

            // Targets whose data turns blood text off drop the request here, before any attachment
            // is created.
            if (!b.data.showBloodFly) {
                tb.Dispose();
                return;
            }

            // The throttle is created on this target's first text and reused afterwards, so
            // spacing is per target, not global.
            var attarch = b.GetAttach<Aux_FlyText>();
            if (attarch == null) {
                attarch = b.Attach(new Aux_FlyText());
            }
            attarch.Fly(new FlyTextUnit(a, b, tb));
        }
    }

    abstract public class FlyTextReplacement_Dll : UnityEngine.EventSystems.UIBehaviour
    {
        public GameObject replacement;
        public GameObject petHit;
        public GameObject petAttack;
    }
    
    /// <summary>
    /// One floating text instance, driven as a ticker until its coroutine ends. Start must be
    /// called once, and from then on the unit owns the Lua table, the pooled _units list and the
    /// pooled instances until load_process finishes or aborts.
    /// </summary>
    public class FlyTextUnit : ITicker
    {
        private IModelEntity _sideA;
        private IModelEntity _sideB;
        private System.Collections.IEnumerator _iter;
        private LuaTable _lua;
        /// <summary>
        /// Rented from ListPool, then released and nulled by whichever path ends the unit.
        /// </summary>
        private List<Unit> _units = ListPool<Unit>.Get();
        /// <summary>
        /// Holds the style prefab instance; it carries the PBloodText_Dll, and the content
        /// instances are parented into it.
        /// </summary>
        private Unit _container;
        /// <summary>
        /// Set by load when the table is malformed or a prefab fails to load; load_process checks
        /// it after load has run to the end.
        /// </summary>
        private bool _loadError;
        
        private enum UnitType
        {
            Style       ,
            Content     ,
        }

        private enum ValueType
        {
            None = 0,
            Int = 1,
            String,
        }
        
        private class Unit
        {
            public UnitType type;
            public ValueType valueType;
            public string    skin   ;
            public GameObject   prefab   ;
            public GameObject   go       ;
            public int          intVal   ;
            public string       strVal   ;
            public System.Collections.IEnumerator process;
        }

        static Layer get_layer()
        {
            // Null when no scene group exists; load_process treats this, like a missing FloatText
            // layer, as an abort.
            return CanvasManager.sceneGroup?.GetLayerByName("FloatText");
        }

        internal FlyTextUnit(IModelEntity a, IModelEntity b, LuaTable lua)
        {
            _sideA = a;
            _sideB = b;
            _lua = lua;
        }

        internal void Start()
        {
            GameTicker.mainThreadTicker.Add(this);
            _iter = load_process();
        }

        void ITicker.Tick(double now)
        {
            // Each tick advances the coroutine one step; when it ends, or was never created, the
            // unit removes itself from the ticker.
            if (_iter != null && _iter.MoveNext()) {
                return;
            }
            _iter = null;
            GameTicker.mainThreadTicker.Remove(this);
        }

        /// <summary>
        /// Abort cleanup: returns the content instances and the container instance to the pool,
        /// releases the list and disposes the Lua table. After a failed load, _units is empty
        /// because load fills it only on success.
        /// </summary>
        private void release_on_abort()
        {
            if (_units != null) {
                for (int i = 0; i < _units.Count; i++) {
                    GameObjectPool.Back(_units[i].go);
                }
                ListPool<Unit>.Release(_units);
                _units = null;
            }
            if (_container != null && _container.go) {
                GameObjectPool.Back(_container.go);
                _container.go = null;
            }
            _lua.Dispose();
        }

        private System.Collections.IEnumerator load_process()
        {
            // The scene's main camera is preferred, with Camera.main as the fallback; with
            // neither, nothing is shown.
            Camera worldCamera = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.main;
            if (!worldCamera) {
                release_on_abort();
                yield break;
            }

            // Text for a target outside the camera's view is discarded before any prefab is
            // loaded.
            if (!worldCamera.InCamera(_sideB.position)) {
                release_on_abort();
                yield break;
            }

            Layer ly = get_layer();
            if (ly == null) {
                GlobalLogger.Error("no fly text layer");
                release_on_abort();
                yield break;
            }
            
            // load is stepped one frame at a time, and its results come back through _loadError,
            // _container and _units.
            for (var iter = load(); iter.MoveNext();) {
                yield return null;
            }

            if (_loadError) {
                release_on_abort();
                yield break;
            }
            
            // put_value parents everything under the layer and fills in the values; a null result
            // means the style instance lacks a PBloodText_Dll.
            var text = put_value(ly);
            if (!text) {
                release_on_abort();
                yield break;
            }
            
            var go = text.gameObject;

            Vector3 opts, ople;
            // CalcOffset gives start and end offsets for the target's height. These are then
            // rotated to the orientation of the vector from sideA to sideB.
            text.CalcOffset(_sideB.height, out opts, out ople);
            float or =  (_sideB.position - _sideA.position).CalcOrientation();
            // When the orientation comes back NaN, a random angle in [0, 360) is used instead.
            if (float.IsNaN(or)) {
                or = 360 * (float) GameTicker.systemRandom.NextDouble();
            }
            opts = opts.Rotate(or);
            ople = ople.Rotate(or);
            Vector3 start = _sideB.position + opts;
            Vector3 end   = _sideB.position + ople;

            // The animation runs on scaled Time.time, and t is elapsed time divided by
            // text.duration. With a duration of 0.8 and 0.4 s elapsed, t is 0.5, and each axis
            // lerps from start to end by its own coordinate curve evaluated at 0.5.
            var startTime = Time.time;
            var invDuration = 1 / text.duration;
            var cs = text.corrdCurves;
            while (true) {
                var time = Time.time;
                // The loop ends once elapsed time exceeds duration, so t is at most 1 on every
                // frame drawn.
                if (time - startTime > text.duration) {
                    break;
                }

                var t = (time - startTime) * invDuration;
                
                Vector3 p = new Vector3();
                for (int i = 0; i < 3; i++) {
                    p[i] = Mathf.Lerp(start[i], end[i], cs[i].Evaluate(t));
                }

                Vector2 uiPoint;
                // If the world point cannot be mapped into the layer, the animation stops early
                // and falls through to the normal cleanup.
                if (!CanvasManager.TryWorldToUI(p, worldCamera, ly, out uiPoint)) {
                    break;
                }
                text.rectTransform.anchoredPosition = uiPoint;
                
                var scale = text.scaleCurve.Evaluate(t);
                text.rectTransform.localScale = Vector3.one * scale;
                
                var alpha = text.alphaCurve.Evaluate(t);
                text.SetAlpha(alpha);
                
                yield return null;
            }

            // Normal end: the content instances and the container go back to the pool, the list
            // goes back to ListPool and the Lua table is disposed, mirroring release_on_abort.
            for (int i = 0; i < _units.Count; i++) {
                GameObjectPool.Back(_units[i].go);
            }
            GameObjectPool.Back(go);

            ListPool<Unit>.Release(_units);
            _units = null;
            
            _lua.Dispose();
        }
        
        /// <summary>
        /// Parses the Lua table into one style unit plus the content units and loads all their
        /// prefabs side by side. On success it stores the style unit as _container and the rest in
        /// _units. The temporary list is recycled when the using block exits, including on yield
        /// break.
        /// </summary>
        private System.Collections.IEnumerator load()
        {
            using (var locker = new RecycleListVO<Unit>()) {
                var temp = locker.list;
                var styleName = _lua.Get<string>("style");
                if (string.IsNullOrEmpty(styleName)) {
                    // A missing or empty style falls back to this default style prefab name.
                    styleName = "BloodTextStyle_0";
                }
                
                var style = new Unit() {type = UnitType.Style, skin = styleName};
                temp.Add(style);
                var items = _lua.Get<object[]>("list");
                if (items == null) {
                    _loadError = true;
                    GlobalLogger.Error("no list");
                    yield break;
                }

                for(int idx = 0; idx < items.Length; idx++) {
                    // Entries that are not tables are skipped; an entry without a style aborts the
                    // whole text.
                    var item = items[idx] as LuaTable;
                    if (item == null) {
                        continue;
                    }
                    
                    Unit unit = new Unit() {
                        skin = item.Get<string>("style"),
                        type = UnitType.Content,
                    };
                    if (string.IsNullOrEmpty(unit.skin)) {
                        _loadError = true;
                        GlobalLogger.Error(string.Format("contents[{0}].style lost", idx));
                        yield break;
                    }
                    // A valueType other than 0, 1 or 2 throws ArgumentOutOfRangeException instead
                    // of being skipped.
                    unit.valueType = (ValueType) item.Get<int>("valueType");
                    switch (unit.valueType) {
                        case ValueType.Int: {
                            unit.intVal = item.Get<int>("value");
                            break;
                        }
                        case ValueType.String: {
                            unit.strVal = item.Get<string>("value");
                            break;
                        }
                        case ValueType.None: {
                            break;
                        }
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // Integer entries with value 0 are dropped, so a zero number yields no content
                    // unit while the style unit still shows.
                    if (unit.valueType == ValueType.Int && unit.intVal == 0) {
                        continue;
                    }
                    
                    temp.Add(unit);
                }
                
                // Each unit gets its own load_unit coroutine, and the loop below advances all of
                // them one step each per frame.
                for (int i = 0; i < temp.Count; i++) {
                    var unit = temp[i];
                    unit.process = load_unit(unit);
                }

                while (true) {
                    bool allOk = true;
                    for (int i = 0; i < temp.Count; i++) {
                        var unit = temp[i];
                        // load_unit clears unit.process itself when it finishes. A unit is
                        // therefore handled here only on the step its loader completes, and it is
                        // skipped from then on.
                        if (unit.process != null && !unit.process.MoveNext()) {
                            // A failed prefab aborts the load: instances already taken from the
                            // pool are returned and nulled, and _loadError is set.
                            if (!unit.prefab) {
                                GlobalLogger.Error(string.Format("{0} {1} lost", i, unit.skin));
                                _loadError = true;
                                for (int j = 0; j < temp.Count; j++) {
                                    if (temp[j].go) {
                                        GameObjectPool.Back(temp[j].go);
                                        temp[j].go = null;
                                    }
                                }
                                yield break;
                            }

                            unit.go = GameObjectPool.Get(unit.prefab);
                        }

                        if (unit.process != null) {
                            allOk = false;
                        }
                    }
                    // The loop ends only when every unit's process is null, meaning every prefab
                    // has loaded and been instantiated from the pool.
                    if (allOk) {
                        break;
                    }
                
                    yield return null;
                }
                
                // The single style unit sits first in temp, so _container gets it and _units gets
                // the content units in Lua list order.
                for (int i = 0; i < temp.Count; i++) {
                    var unit = temp[i];
                    if (unit.type == UnitType.Style) {
                        _container = unit;
                    } else {
                        _units.Add(unit);
                    }
                }
            }
        }

        /// <summary>
        /// True when x's Follow target slot holds the id of the entity the scene follows.
        /// </summary>
        static bool is_my_pet(IModelEntity x)
        {
            if (x == null) {
                return false;
            }

            var hostEntity = SceneCenter.followTarget as IModelEntity;
            if (hostEntity == null) {
                return false;
            }
            return x.targets.GetSlot(TargetType.Follow).id == hostEntity.id;
        }

        /// <summary>
        /// An entity counts as a pet only if both the Npc entity flag and the Pet npc flag are set.
        /// </summary>
        static bool is_pet(IModelEntity x)
        {
            if (x == null) {
                return false;
            }

            if ((x.entityType & EntityType.Npc) == 0) {
                return false;
            }
            
            if ((x.npcType & NpcType.Pet) == 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reference comparison with the entity the scene follows.
        /// </summary>
        static bool is_host(IEntity x)
        {
            return SceneCenter.followTarget == x;
        }
        
        /// <summary>
        /// Loads the skin with scene lifetime, then may swap the prefab for a variant from its
        /// FlyTextReplacement_Dll. It uses replacement when the target is the followed entity,
        /// otherwise petHit when the target is that entity's pet, otherwise petAttack when sideA
        /// is. An empty variant field keeps the loaded prefab, and a failed load leaves unit.prefab
        /// unset.
        /// </summary>
        private System.Collections.IEnumerator load_unit(Unit unit)
        {
            var loader = new PrefabLoader();
            for (var iter = loader.Load(unit.skin, AssetLife.SceneLife); iter.MoveNext();) {
                yield return null;
            }

            // Cleared before any early exit, so load sees the unit as finished on this same step.
            unit.process = null;
            var prefab = loader.prefab;
            if (!prefab) {
                yield break;
            }
            
            if (is_host(_sideB)) {
                var css = prefab.GetComponent<FlyTextReplacement_Dll>();
                if (css && css.replacement) {
                    prefab = css.replacement;
                }
            } else if (is_my_pet(_sideB)) {
                var css = prefab.GetComponent<FlyTextReplacement_Dll>();
                if (css && css.petHit) {
                    prefab = css.petHit;
                }
            } else if (is_my_pet(_sideA)) {
                var css = prefab.GetComponent<FlyTextReplacement_Dll>();
                if (css && css.petAttack) {
                    prefab = css.petAttack;
                }
            }
            
            unit.prefab = prefab;
        }

        /// <summary>
        /// Requires _container to have been set by a successful load. Parenting with
        /// worldPositionStays false keeps the prefab's local layout under the layer rect. Each
        /// content instance receives its value through IValueField when it has one, then is
        /// parented under the container and activated, and the container is activated last.
        /// </summary>
        private PBloodText_Dll put_value(Layer ly)
        {
            var go = _container.go;
            PBloodText_Dll text = go.GetComponentInChildren<PBloodText_Dll>();
            if (!text) {
                GlobalLogger.Error(string.Format("{0} has no BloodText", go));
                return null;
            }
            
            var tr = go.transform;
            tr.SetParent(ly.rect, false);
            for (int i = 0; i < _units.Count; i++) {
                var unit = _units[i];
                switch (unit.valueType) {
                    case ValueType.Int: {
                        var val = unit.go.GetComponent<IValueField<int>>();
                        if (val != null) {
                            val.SetValue(unit.intVal);
                        }
                        break;
                    }
                    case ValueType.String: {
                        var val = unit.go.GetComponent<IValueField<string>>();
                        if (val != null) {
                            val.SetValue(unit.strVal);
                        }
                        break;
                    }
                    case ValueType.None: {
                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                unit.go.transform.SetParent(tr, false);
                GameObjectUtils.SetActive(unit.go, true);
            }
            GameObjectUtils.SetActive(go, true);
            return text;
        }
    }
}
