/*
 * Drives a dropped item's entity. Enter sets its physics, interactivity and navigation layer from
 * the drop data and its dropper, and Tick then either advances a pickup effect or checks expiry
 * and automatic pickup. Pick accepts a picker at most once per second of entity time. With no
 * effect configured it reports the pickup to Lua at once; otherwise it starts an FxFireRunner
 * whose completion reports the pickup and marks the entity for disposal. Exit removes the entity
 * from the map and disposes any runner.
 */
using System.Collections.Generic;
using game.ai.firefx;
using game.lua;
using game.manager;
using game.mono.data;
using game.ui;
using pure.scene.asset;
using pure.stateMachine;
using pure.ticker;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.entity
{
    public class Aux_Drop : IAux_Data, IAuxInternalTick
    {
        private IModelEntity _entity;
        private DropData_Dll _data;
        private FxFireRunner _runner;
        /// <summary>
        /// Drop start time from the source, measured against autoTimeThreshold before an auto
        /// pickup.
        /// </summary>
        private readonly double _enterTime;

        int IAux_Data.careerId
        {
            get { return 0; }
        }

        public long dropperId { get; }
        public long dropId { get; }

        /// <summary>
        /// 外部的判定干扰
        /// </summary>
        private float _rangeAdd = -1;

        /// <summary>
        /// Distance the followed host has walked since the first auto-pick check, summed across
        /// ticks.
        /// </summary>
        private float _passed;
        private Vector3 _hostPosition;
        private bool _position_pick;

        /// <summary>
        /// 瞬间对象内锁
        /// </summary>
        private long _pickerId;

        /// <summary>
        /// Entity time of the last accepted pick; starting at 0 means the first pick needs entity
        /// time above 1.
        /// </summary>
        private double _pickTime;
        private IDropData _source;

        public Aux_Drop(DropData_Dll data, IDropData source)
        {
            _data = data;
            dropId = source.id;
            dropperId = source.dropper;
            _enterTime = source.begtime;
            _source = source;
        }

        public void SetEntity(IEntity en)
        {
            _entity = (IModelEntity) en;
        }

        void IAuxiliary.Enter()
        {
            var ps = _entity.physicStatus;
            ps.useGravity = _data.useGravity;
            ps.useCollide = _data.useCollide;
            // The status is read, changed and assigned back as a whole so the entity receives the
            // new flags.
            _entity.physicStatus = ps;
            // Auto-pick drops are not interactive, and only interactive ones receive nearby data.
            _entity.interactive = !_data.autoPick;
            if (_entity.interactive)
                _entity.nearbyData = _data.nearbyData;

            var root = EntityManager.Find<IModelEntity>(dropperId);
            // Copies the dropper's navigation layer, or 0 when the dropper cannot be found.
            _entity.navLayer = root != null ? root.navLayer : (short) 0;
        }

        void ITicker.Tick(double now)
        {
            if (_runner != null)
            {
                _runner.Tick(now);
                // Once the effect finishes, the pickup is reported and the entity marked for
                // disposal; expiry and auto-pick checks are skipped while an effect runs.
                if (_runner.Done)
                {
                    BridgeCallLua.PickDrop(_pickerId, _entity.id);
                    _entity.MarkWillDispose();
                    return;
                }
            }
            else
            {
                if (disposable(now))
                {
                    _entity.MarkWillDispose();
                    return;
                }

                if (ok_with_pick_interval())
                    if (_data.autoPick)
                        try_autopick(now);
            }
        }

        private bool ok_with_pick_interval()
        {
            // Picks are rate limited: more than one second of entity time must pass since
            // _pickTime.
            return _entity.time.time - _pickTime > 1;
        }

        private void try_autopick(double now)
        {
            var host = SceneCenter.followTarget as IModelEntity;
            if (host == null) return;

            if (!Check(host, DropCheckMode.Default)) return;

            if (!_position_pick)
            {
                _hostPosition = host.position;
                _passed = 0;
                _position_pick = true;
            }

            // Host movement is summed per tick, so the host must have moved autoDistanceThreshold
            // in total before any auto pickup.
            _passed += (host.position - _hostPosition).magnitude;
            _hostPosition = host.position;
            if (_passed < _data.autoDistanceThreshold) return;
            if (now - _enterTime < _data.autoTimeThreshold) return;

            var threshold = get_auto_pick_range();
            // Squared planar distances are compared, e.g. range 2 and host 1.5 away gives 2.25 <
            // 4, so the item is picked.
            if ((host.position - _entity.position)
                .ToVec2().sqrMagnitude < threshold.Sqr())
                Pick(host);
        }

        private float get_auto_pick_range()
        {
            var ori = _data.detectRange;
            // A rangeProperty of -1 returns detectRange unchanged; otherwise the range is scaled
            // by 1 plus _rangeAdd, with a negative value first clamped to 0.
            if (_data.rangeProperty == -1)
                return ori;
            if (_rangeAdd < 0)
                _rangeAdd = 0;

            return ori * (1 + _rangeAdd);
        }

        public void Pick(IModelEntity bywhom)
        {
            if (!ok_with_pick_interval()) return;
            _pickTime = _entity.time.time;
            _pickerId = bywhom.id;
            var fx = _data.GetFx();
            if (fx == null)
            {
                BridgeCallLua.PickDrop(_pickerId, _entity.id);
                return;
            }

            // The picker becomes the current target so the effect runner can aim at it.
            _entity.targets.Set(TargetType.Current, bywhom);
            _runner = new FxFireRunner(_entity, fx)
            {
                presetTarget = bywhom,
                targetPos = bywhom.position
            };
            _runner.Enter();
        }

        private bool owner_lost()
        {
            return false;
        }

        private bool disposable(double now)
        {
            // 是否过期或者掉落者已经不在了
            if (_source.overdue()) return true;
            return owner_lost() && _data.autoPick;
        }

        public bool Check(IModelEntity bywhom, DropCheckMode mode)
        {
            // Auto mode is refused outright for drops without autoPick; other cases defer to the
            // source's canPick with the mode's integer value.
            if (mode == DropCheckMode.Auto && !_data.autoPick) return false;
            return _source.canPick(bywhom.id, (int) mode);
        }

        public bool CanAutoPick(IModelEntity bywhom)
        {
            if (!_data.autoPick) return false;
            return _source.canPick(bywhom.id, 1);
        }

        void IAuxiliary.Exit()
        {
            MapManager.Remove(_entity);
            // Unity object check, so a destroyed data component is skipped.
            if (_data)
            {
                var bone = _data.GetComponent<FbxBone_Dll>();
                if (bone)
                    bone.prefab = null;
            }

            if (_runner != null)
            {
                _runner.Dispose();
                _runner = null;
            }
        }

        Relation IAux_Relation.GetRalationTo(IModelEntity target)
        {
            return 0;
        }

        void IAux_Data.SetModeTime(ActionMode m, double time)
        {
        }

        void IAux_Data.EnterAttack()
        {
        }

        double IAux_Data.GetModeTime(ActionMode m)
        {
            return 0;
        }

        bool IAux_Data.active
        {
            // Reads as inactive for one second after each accepted pick.
            get { return ok_with_pick_interval(); }
        }

        bool IAux_Data.canPush
        {
            get { return false; }
        }

        bool IAux_Data.canHitFly
        {
            get { return false; }
        }

        bool IAux_Data.showBloodFly
        {
            get { return false; }
        }

        HitMode IAux_Data.hitMode
        {
            get { return HitMode.None; }
        }

        AssistData IAux_Data.assist
        {
            get { return null; }
        }

        public int pathFindLoopAdd
        {
            get { return 0; }
        }

        float IAux_Data.dieAwayPossibility
        {
            get { return 0; }
        }
    }
}
