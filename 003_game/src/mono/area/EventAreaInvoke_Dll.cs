/*
 * Finds which movables lie in an EventArea_Dll and turns the changes into enter and leave
 * callbacks. Every detectFrame ticks, Tick hands do_caculate to ThreadSystem.Run if no pass is
 * running; the pass fills the cache by groupMode, removes excluded npcs and marks itself Complete
 * under locks. A later Tick then has invoke_change compare the result with the held set, fire
 * leaves before enters, release the cache and return to Idle. _status links the two sides, and
 * AddListener keeps each callback registered once.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.mono.data;
using game.mono.data.npc;
using game.mono.mono;
using game.physic;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace game.mono.area
{
    /// <summary>
    /// 全局事件触发区域
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class EventAreaInvoke_Dll : TickableMono
    {
        public enum GroupMode
        {
            All,

            /// <summary>
            /// 主角
            /// </summary>
            Host,

            /// <summary>
            /// 自定义
            /// </summary>
            List,
        }

        public delegate void InOutCallback(IMovable entity, bool enter);

        /// <summary>
        /// Idle becomes Caculating when Tick starts a pass, Caculating becomes Complete when the
        /// pass ends, and Complete returns to Idle after invoke_change; a pass without an AOI goes
        /// straight back to Idle.
        /// </summary>
        private enum Status
        {
            Idle,
            Caculating,
            Complete
        }

        public int countInRange => _container.Count;
        public GroupMode groupMode;

        /// <summary>
        /// 特殊指定npc
        /// </summary>
        public NpcInstance_Dll[] npcList;

        /// <summary>
        /// 排除列表
        /// </summary>
        public NpcInstance_Dll[] excludeList;

        /// <summary>
        /// 区域
        /// </summary>
        [SerializeField] private EventArea_Dll _area;

        /// <summary>
        /// 检测的帧频次
        /// </summary>
        [SerializeField, Range(1, 60)]
        public int detectFrame = 5;

        /// <summary>
        /// 对实体火绒棒进行检测
        /// </summary>
        public bool detectAirCollider;

        /// <summary>
        /// 火绒棒半径参与检测
        /// </summary>
        public bool consideRadius;

        /// <summary>
        /// 尸体是否参与
        /// </summary>
        public bool deathIsOk;

        /// <summary>
        /// When true, Tick returns early while the area is off camera, which stops both new passes
        /// and delivery of a finished one.
        /// </summary>
        public bool detectInView = true;

        /// <summary>
        /// Movables reported as inside by the last delivered pass; countInRange reads its size.
        /// </summary>
        private readonly List<IMovable> _container = new List<IMovable>(); //所有已参评节点
        private int _frame;
        private readonly Cache _cache = new Cache(); //计算时的临时空间
        private InOutCallback _events;

        Status _status = Status.Idle;

        string _self;

        protected override void OnEnable()
        {
            if (!_area)
                _area = GetComponent<EventArea_Dll>();

            // A random start frame spreads the passes of different areas over frames; with
            // detectFrame 5 and a start of 3, the first pass begins two ticks later.
            _frame = UnityEngine.Random.Range(0, 60);

            _self = ToString();

            base.OnEnable();
        }

        public override void Tick(double now)
        {
            if (!isActiveAndEnabled) return;

            if (detectInView)
            {
                if (!_area.InCamera())
                    return;
            }

            _frame++;

            // Only an idle invoker starts a pass, so a slow pass simply skips the triggers that
            // fall while it runs.
            if (_frame % detectFrame == 0)
            {
                if (_status == Status.Idle)
                {
                    _status = Status.Caculating;
                    _cache.Start();
                    ThreadSystem.Run(this, do_caculate);
                }
            }

            if (_status == Status.Complete)
            {
                invoke_change();
            }
        }

        /// <summary>
        /// 内部计算方法
        /// </summary>
        void do_caculate()
        {
            var aoi = SceneCenter.aoi;
            // Without an AOI, the pass returns to Idle so a later pass can try again.
            if (aoi == null)
            {
                _status = Status.Idle;
                return;
            }
            // The cache lock guards the list this pass fills; the AOI lock serialises the query
            // with other code that locks the same AOI.
            lock (_cache)
            {
                lock (aoi)
                {
                    switch (groupMode)
                    {
                        case GroupMode.All:
                            aoi.GetObjectInArea(_area.bounds, _cache.inRange, new aoi_filter(this));
                            break;
                        case GroupMode.List:
                            if (npcList != null)
                            {
                                for (int i = 0; i < npcList.Length; i++)
                                {
                                    if (!npcList[i]) continue;
                                    var o = npcList[i].entity;
                                    if (o != null)
                                        if (new aoi_filter(this).Check(o))
                                            _cache.inRange.Add(o);
                                }
                            }

                            break;
                        case GroupMode.Host:
                        {
                            var host = SceneCenter.followTarget;
                            if (host != null)
                                if (new aoi_filter(this).Check(host))
                                    _cache.inRange.Add(host);
                        }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    if (excludeList != null && excludeList.Length > 0)
                    {
                        // Walking j backwards keeps indices valid after RemoveAt, and the break
                        // moves on to the next candidate once one exclusion matches; a null
                        // exclusion entry is logged once for each candidate checked.
                        for (int j = _cache.inRange.Count - 1; j >= 0; j--)
                        for (int i = 0; i < excludeList.Length; i++)
                        {
                            var npc = excludeList[i];
                            if (!npc)
                            {
                                GlobalLogger.Error($"{_self} exclude at {i} is nil",npc);
                                continue;
                            }

                            if (_cache.inRange[j] == excludeList[i].entity)
                            {
                                _cache.inRange.RemoveAt(j);
                                break;
                            }
                        }
                    }

                    // Set last, inside the locks, so Tick only applies a fully built list.
                    _status = Status.Complete;
                }
            }
        }

        struct aoi_filter : IAOIPredicator<IMovable>
        {
            private EventAreaInvoke_Dll _invoker;

            internal aoi_filter(EventAreaInvoke_Dll rt)
            {
                _invoker = rt;
            }

            /// <summary>
            /// Accepts only model entities; an inactive one passes only when it is dead and
            /// deathIsOk is set. It then passes if its own position is in the area, or, with
            /// detectAirCollider, if any of its physics cylinders is.
            /// </summary>
            public bool Check(IMovable m)
            {
                if (!_invoker._area) return false;
                if (!(m is IModelEntity model))
                    return false;
                if (!model.active)
                {
                    //尸体可参与
                    if (model.mode != ActionMode.Dead || !_invoker.deathIsOk)
                    {
                        return false;
                    }
                }

                if (range_detect(m.position, m.radius))
                    return true;

                //特殊检测,检测角色的火绒棒
                if (_invoker.detectAirCollider)
                {
                    var colliders = model.physic?.cylinders;
                    if (colliders != null)
                        for (int i = 0; i < colliders.Count; i++)
                        {
                            var wall = colliders[i];
                            if (range_detect(wall.position, wall.radius))
                                return true;
                        }
                }

                return false;
            }

            bool range_detect(Vector3 p, float radius)
            {
                // Without consideRadius only the point is tested; with it, the radius is passed to
                // the area test as well.
                if (!_invoker.consideRadius)
                    return _invoker._area.InRange(p);
                return _invoker._area.InRange(p, radius);
            }
        }


        /// <summary>
        /// 执行变化
        /// </summary>
        void invoke_change()
        {
            using (var removeList = default(RecycleListVO<IMovable>))
            using (var insertList = default(RecycleListVO<IMovable>))
            {
                var container_now = _cache.inRange;
                var container_remove = removeList.list;
                var container_insert = insertList.list;

                try
                {
                    // Walks backwards so RemoveAt does not skip the next element.
                    for (int i = _container.Count - 1; i >= 0; i--)
                    {
                        if (!container_now.Contains(_container[i]))
                        {
                            container_remove.Add(_container[i]);
                            _container.RemoveAt(i);
                        }
                    }

                    for (int i = 0; i < container_now.Count; i++)
                    {
                        if (!_container.Contains(container_now[i]))
                        {
                            container_insert.Add(container_now[i]);
                            _container.Add(container_now[i]);
                        }
                    }

                    // Callbacks run after _container is updated, so countInRange already shows the
                    // new set inside them, and all leaves are sent before any enter.
                    for (int i = 0; i < container_remove.Count; i++)
                    {
                        _events?.Invoke(container_remove[i], false);
                    }

                    for (int i = 0; i < container_insert.Count; i++)
                    {
                        _events?.Invoke(container_insert[i], true);
                    }
                }
                finally
                {
                    // Runs even if a listener throws, so the pooled list is returned and the next
                    // pass can start.
                    _cache.Clear();
                    _status = Status.Idle;
                }
            }
        }

        public void AddListener(InOutCallback call)
        {
            // Removing first means that adding the same listener twice still leaves a single
            // registration, so it is not called twice per event.
            _events -= call;
            _events += call;
        }

        public void RemoveListener(InOutCallback call)
        {
            _events -= call;
        }

        /// <summary>
        /// A Complete result that was not yet delivered is dropped here; the next Start clears the
        /// stale list.
        /// </summary>
        protected override void OnDisable()
        {
            // A running pass is left to finish; its result is applied after re-enable.
            if (_status != Status.Caculating)
                _status = Status.Idle;

            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            _events = null;
            base.OnDestroy();
        }

        /// <summary>
        /// 临时计算时使用的内存空间
        /// </summary>
        class Cache
        {
            internal List<IMovable> inRange;

            /// <summary>
            /// Reuses the list left from an earlier pass, such as one that ended without delivery,
            /// or takes one from the pool after Clear.
            /// </summary>
            internal void Start()
            {
                if (inRange != null)
                    inRange.Clear();
                else
                    inRange = ListPool<IMovable>.Get();
            }

            internal void Clear()
            {
                // Returns the list to the pool and nulls the field so the next Start fetches a
                // fresh one.
                if (inRange != null)
                {
                    ListPool<IMovable>.Release(inRange);
                    inRange = null;
                }
            }
        }
    }
}
