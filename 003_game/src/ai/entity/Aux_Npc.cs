/*
 * Holds an NPC's configuration and follows its action mode. The Set overloads copy instance, init
 * and NPC data onto this object and its entity, and they reuse or attach one Aux_Labels helper.
 * Restore reapplies the stored instance and then its init data. On each tick, and on each read of
 * active, update_mode compares the entity's mode with the last one seen. On a change it runs exit
 * handling for the old mode and then entry handling for the new one, which stamps the mode time,
 * sets animator and execution state, and reports the change to Lua. Range checks, extra data
 * lookup and relations read the copied settings. SetEntity must come first.
 */
using System;
using System.Collections.Generic;
using game.lua;
using game.manager;
using game.mono;
using game.mono.data;
using game.mono.data.npc;
using game.mono.mono;
using game.mono.range;
using game.physic;
using pure.stateMachine;
using pure.utils.animation;
using pure.ticker;
using UnityEngine;
using pure.physic;

namespace game.ai.entity
{
    public class Aux_Npc : IAux_Data, IAux_Relation, IAuxiliary, IAuxInternalTick
    {
        private NpcType _type;
        private SightData _sight;
        private NpcFuncData[] _extraDatas;

        private Range_Npc[] _rangeSetting;
        private bool _executing;
        private ActionMode _mode;
        /// <summary>
        /// Indexed by the integer value of an ActionMode, so mode values must stay below 20 or the
        /// index throws.
        /// </summary>
        private readonly double[] _modeTime = new double[20];
        /// <summary>
        /// Public and never read or written anywhere else in this class.
        /// </summary>
        public game.ai.personality.task.NpcTask nextTask;
        private NpcInstance_Dll _inst;
        
        private IModelEntity _entity;
        private MonsterType _monsterType = MonsterType.None;

        public EscapeGroup_Dll escapeGroup { get; private set; }
        int IAux_Data.careerId { get { return 0; } }
        public bool showBloodFly { get; private set; }
        
        /// <summary>
        /// Fetched lazily from Lua the first time it is read. Because None means "not fetched yet",
        /// a None answer from Lua is asked for again on every read.
        /// </summary>
        public MonsterType monsterType
        {
            get
            {
                if (_monsterType == MonsterType.None)
                {
                    _monsterType = BridgeCallLua.GetMonsterType(_entity);
                }
                return _monsterType;
            }
        }

        public int npcId { get; private set; }
        public Vector3 birthPoint { get; private set; }

        /// <summary>
        /// Returns the stored sight with its radius capped by the buff collection's maxSight; for
        /// example, radius 12 with a max of 8 gives 8, and radius 5 with a max of 8 stays 5.
        /// </summary>
        public SightData sight
        {/*由助理动态更改*/
            get
            {
                SightData data = _sight;
                float max = _entity.buffCollection.maxSight;
                data.radius = Math.Min(data.radius, max);
                return data;
            }
        }

        int IAux_Data.pathFindLoopAdd { get { return 0; } }

        void IAux_Data.EnterAttack()
        {
        }
        public int turnSideFrame { get; set; }
        public AssistData assist { get; private set; }
        public HitMode hitMode { get; private set; }
        public int enterIdleCount { get; private set; }
        public bool canPush { get; private set; }
        public float dieAwayPossibility { get; private set; }
        public bool canHitFly { get; private set; }
        public double attackEnterTime { get; private set; }
        public float rebirthDuration { get; private set; }

        /// <summary>
        /// Needs an earlier Set(NpcInstance_Dll), because _inst is only assigned there.
        /// </summary>
        public void Restore()
        {
            Set(_inst).Set(_inst.initData);
        }

        public Aux_Npc Set(NpcInstance_Dll inst)
        {
            _inst = inst;
            // If the action tree cannot be set, this logs the entity's name and rethrows the
            // exception, so the rest of the setup is skipped.
            try
            {
                _entity.actionCollection.Set(inst.actions);
            }
            catch (Exception)
            {
                Debug.LogError($"{_entity.name} set action tree fail");
                throw;
            }
            _entity.actionCollection.Set(inst.actions);
            _entity.thinkCollection.Set(inst.thinks);
            _entity.buffCollection.Set(inst.buffs);
            // Takes the instance transform's position at the moment of the call. SetBirthPoint can
            // override it later.
            birthPoint = _inst.transform.position;
            _rangeSetting = inst.rangeSetting;
            _sight = inst.sight;
            assist = inst.assist;
            _extraDatas = inst.extraDatas;
            _type = inst.npcType;
            _entity.npcType = _type;
            rebirthDuration = inst.rebirthDuration;
            escapeGroup = inst.escapeGroup;
            var nearby = inst.nearbyData;
            // Nearby data is only replaced when the instance has an active one, otherwise the
            // entity keeps what it had.
            if (null != nearby && nearby.isActive)
            {
                _entity.nearbyData = nearby;
            }
            // Reuses an existing Aux_Labels, so repeated Set calls share one flag record and never
            // attach the same label kind twice.
            var labels  = _entity.GetAttach<Aux_Labels>() ?? _entity.Attach(new Aux_Labels());
            labels.AddLabel(inst.extraLabels);

            // Each extra data entry that tests true attaches its own labels to the entity.
            NpcFuncData[] data = inst.extraDatas;
            if (null != data)
            {
                foreach (var da in data)
                {
                    if (da)
                    {
                        da.AddLabel(_entity);
                    }
                }
            }
            
            // The render angle settings are applied only when a RendererCore is already attached.
            RendererCore renderer = _entity.GetAttach<RendererCore>();
            if(null != renderer)
            {
                renderer.angleOffset = inst.renderAngle.angleOffset;
                renderer.supportAngle = inst.renderAngle.supportAngle;
                renderer.mirror = inst.renderAngle.mirror;
                renderer.mirrorSector = inst.renderAngle.mirrorSector;
                renderer.faceCamera = inst.renderAngle.faceCamera;
                renderer.faceCameraOffsetY = inst.renderAngle.faceCameraOffsetY;
            }

            return this;
        }

        /// <summary>
        /// Copies per-spawn behaviour flags onto this object and the entity.
        /// </summary>
        public Aux_Npc Set(NpcInitData data)
        {
            hitMode = data.hitMode;
            dieAwayPossibility = data.dieAwayPossibility;
            canPush = data.canPush;
            canHitFly = data.canHitFly;
            _entity.antiHit.SetBase(data.antiHit);
            _entity.focusable = data.focusable;
            showBloodFly = data.showBloodFly;
            _entity.interactive = data.interactive;
            _entity.shaderCollection.main.occlusion = data.useOcclusion;
            _entity.visible = data.visible;
            // Combines the three physics switches into one flag set; for example, gravity and
            // collide on with geometry off gives UseGravity|UseCollide, cast to PhysicStatus.
            PhysicMode pm = PhysicMode.None;
            if (data.useGravity)
            {
                pm |= PhysicMode.UseGravity;
            }
            if (data.useGeometry)
            {
                pm |=PhysicMode.UseGeometry;
            }
            if (data.useCollide)
            {
                pm |=PhysicMode.UseCollide;
            }
            _entity.physicStatus = (PhysicStatus)pm;
            _entity.navLayer = (short)data.navLayer;

            // Writing the mode directly does not run exit or entry handling here. The next
            // update_mode sees the difference and runs them.
            _entity.mode = data.mode;
            return this;
        }

        public Aux_Npc Set(NpcData_Dll data)
        {
            npcId = data.npcId;
            
            // Uses the same shared helper as Set(NpcInstance_Dll), so labels from both sources are
            // merged.
            var labels  = _entity.GetAttach<Aux_Labels>() ?? _entity.Attach(new Aux_Labels());
            labels.AddLabel(data.labels);
            return this;
        }

        public Aux_Npc SetBirthPoint(Vector3 v)
        {
            birthPoint = v;
            return this;
        }

        /// <summary>
        /// Returns the first range setting whose usage shares any bit with the requested usage, so
        /// the array order decides which range wins. _rangeSetting must already be set by
        /// Set(NpcInstance_Dll).
        /// </summary>
        public bool TryGetRange(NpcRangeUsage usage, out Range_Npc range)
        {
            range = null;
            for (int i = 0; i < _rangeSetting.Length; i++)
            {
                if ((_rangeSetting[i].usage & usage) != 0)
                {
                    range = _rangeSetting[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Measures the target's position against this entity's position using the matched range.
        /// When no range matches, it returns defaulVal.
        /// </summary>
        public bool InRange(IMovable target, NpcRangeUsage usage, bool defaulVal = false)
        {
            Range_Npc range;
            if (TryGetRange(usage, out range))
            {
                return range.InRange(target.position, _entity.position);
            }
            return defaulVal;
        }

        void IAuxiliary.SetEntity(IEntity en)
        {
            _entity = en as IModelEntity;
            // A value of -1 marks "not currently in attack mode".
            attackEnterTime = -1;
        }

        void IAuxiliary.Enter()
        {
        }

        /// <summary>
        /// Stores the time and sets _mode and the entity mode together. Since they then match,
        /// update_mode sees no change and no exit or entry handling runs for this switch.
        /// </summary>
        public void SetModeTime(ActionMode m, double time)
        {
            _modeTime[(int)m] = time;
            _mode = m;
            _entity.mode = m;
        }

        public double GetModeTime(ActionMode m)
        {
            return _modeTime[(int)m];
        }

        /// <summary>
        /// Returns the first extra data entry of type T, or null when the array is null or holds no
        /// T.
        /// </summary>
        public T GetExtraData<T>() where T:class
        {
            if (null == _extraDatas)
                return default(T);

            for (int i = 0; i < _extraDatas.Length; i++)
            {
                if (_extraDatas[i] is T)
                    return _extraDatas[i] as T;
            }
            return default(T);
        }

        /// <summary>
        /// Reading this property runs update_mode, so it can fire mode transition handling and Lua
        /// calls as a side effect.
        /// </summary>
        public bool active
        {
            get
            {
                if (null == _entity) return false;
                update_mode();
                switch (_mode)
                {
                    case ActionMode.Dead:
                    case ActionMode.InActivate:
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Runs while _mode still holds the old mode.
        /// </summary>
        private void on_exit_mode(ActionMode prev, ActionMode next)
        {
            switch (prev)
            {
                case ActionMode.IdleSelected:
                {
                    // Clears the followed entity's current target only if that target is this NPC.
                    IModelEntity follow = SceneCenter.followTarget as IModelEntity;
                    if (null != follow && follow.targets.GetSlot(TargetType.Current) == _entity.id)
                        follow.targets.Set(TargetType.Current, null);
                    break;
                }
                case ActionMode.Attack:
                    // Leaving Attack always clears the attack time, but it skips the animator
                    // reset when the NPC is dying.
                    attackEnterTime = -1;
                    if (next == ActionMode.Dead)
                        break;
                    new AnimatorSetJob().SetInt(_entity, AnimatorType.AttackMode, 0);
                    break;
                case ActionMode.Dead:
                    // Leaving Dead means the NPC is coming back, so Lua is told to rebirth it and
                    // any execution state is dropped.
                    BridgeCallLua.Rebirth(_entity.id);
                    _executing = false;
                    break;
            }
        }

        private void on_enter_mode(ActionMode prev,ActionMode curr)
        {
            double now = _entity.time.time;
            // Stamps the entry time of every mode, so GetModeTime reports when each mode was last
            // entered.
            _modeTime[(int)curr] = now;
            switch (curr)
            {
                case ActionMode.Attack:
                    new AnimatorSetJob().SetInt(_entity, AnimatorType.AttackMode, 1);
                    attackEnterTime = now;
                    AuxLabel_EnterAttack attack = _entity.GetAttach<AuxLabel_EnterAttack>();
                    // Activates the enter-attack label if one is attached.
                    if(null != attack)
                        attack.active = true;
                    break;
                case ActionMode.Execute:
                case ActionMode.ExecuteSelected:
                    // From now on update_mode rewrites modes through its executing mapping until
                    // Dead is left.
                    _executing = true;
                    break;
                case ActionMode.Dead:
                    // Buffs are removed as soon as Dead is entered.
                    BuffCollection.Remove(_entity);
                    break;
                case ActionMode.Idle:
                    enterIdleCount ++;
                    break;
                
            }
            update_nearby_visible();
            if(null == _entity)return;
            BridgeCallLua.ChangeActionMode(_entity.id, prev, curr);
        }

        private void update_mode()
        {
            if(null == _entity)return;
            ActionMode now = _entity.mode;
            // While executing, ExecuteSelected becomes Execute and every other mode except
            // Execute, IdleSelected and Dead becomes ExecuteSelected. Execute is kept as is.
            if (_executing)
            {
                switch (now)
                {
                    case ActionMode.Execute:
                    case ActionMode.IdleSelected:
                    case ActionMode.Dead:
                        break;
                    case ActionMode.ExecuteSelected:
                        now = ActionMode.Execute;
                        break;
                    default:
                        now = ActionMode.ExecuteSelected;
                        break;
                }
                // The remapped mode is written back so the entity and this object agree.
                _entity.mode = now;
            }
            // Exit handling sees the old _mode, and entry handling runs after _mode is updated.
            // For example, while executing, an entity mode of Idle becomes ExecuteSelected, which
            // runs exit for the previous mode and then entry for ExecuteSelected.
            if (_mode != now)
            {
                ActionMode prev = _mode;
                on_exit_mode(prev, now);
                _mode = now;
                on_enter_mode(prev, now);
            }
        }

        void ITicker.Tick(double now)
        {
            // Visibility is computed from the mode seen on the previous tick. Any mode change
            // during this tick recomputes it in on_enter_mode.
            update_nearby_visible();
            
            update_mode();
        }

        /// <summary>
        /// Hides the nearby display when the entity is disposed, dead, idle-selected or inactive,
        /// and shows it otherwise. It does nothing when there is no nearby data.
        /// </summary>
        private void update_nearby_visible()
        {
            NearbyData nearby = _entity.nearbyData;
            if(null == nearby)return;
            if (_entity.isDisposed || _mode == ActionMode.Dead || _mode == ActionMode.IdleSelected ||
                _mode == ActionMode.InActivate)
            {
                nearby.visible = false;
                return;
            }
            nearby.visible = true;
        }

        void IAuxiliary.Exit()
        {
        }

        /// <summary>
        /// Returns 0 for no relation. The checks run in a fixed order: null or inactive target,
        /// self, then Trap, Follow and Npc/Broken rules. A type carrying several of these flags
        /// uses the first rule that applies.
        /// </summary>
        public Relation GetRalationTo(IModelEntity target)
        {
            if (null == target || !target.active)
            {
                return 0;
            }
            if (target == _entity)
            {
                return Relation.Self;
            }
            
            // A trap is hostile to the host and to NPCs typed Npc or Broken, and neutral to
            // everything else.
            if ((_type & NpcType.Trap) != 0)
            {
                if (target.isHost)
                {
                    return Relation.Enemy;
                }
                Aux_Npc other = target.data as Aux_Npc;
                if (null != other && (other._type & (NpcType.Npc | NpcType.Broken)) != 0)
                {
                    return Relation.Enemy;
                }
                return 0;
            }
            
            // A follower is allied with the entity in its Follow target slot. Toward Npc or Broken
            // NPCs it is an enemy when their relation values differ and an ally when they match.
            if ((_type & NpcType.Follow) != 0)
            {
                if (target.id == _entity.targets.GetSlot(TargetType.Follow))
                {
                    return Relation.Ally;
                }
                if (target == _entity)
                {
                    return Relation.Self;
                }
                Aux_Npc other = target.data as Aux_Npc;
                if (null != other && (other._type & (NpcType.Npc|NpcType.Broken)) != 0)
                {
                    if (_entity.relation != target.relation)
                    {
                        return Relation.Enemy;
                    }
                    return Relation.Ally;
                }
                return 0;
            }

            if ((_type & (NpcType.Npc| NpcType.Broken)) != 0)
            {
                if (target.isHost)
                {
                    // Toward the host, an Npc or Broken NPC returns its own relation value.
                    return _entity.relation;
                }
                Aux_Npc other = target.data as Aux_Npc;
                if (null != other)
                {
                    // Broken NPCs are hostile to every Npc or Broken NPC, whatever their relation
                    // values.
                    if ((other._type & NpcType.Broken) != 0)
                    {
                        return Relation.Enemy;
                    }
                    if ((other._type & NpcType.Npc) != 0)
                    {
                        if (_entity.relation != target.relation)
                        {
                            return Relation.Enemy;
                        }
                        return Relation.Ally;
                    }
                }
            }
            
            return 0;
        }
    }
}
