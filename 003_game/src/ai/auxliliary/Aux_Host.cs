/*
 * Holds the host data and relation rules for an entity. Each tick it follows changes in the
 * entity's ActionMode and stamps the time each mode is entered. It also reports a changed
 * HostFocus target to Lua and clears the animator attack mode after ten seconds without
 * EnterAttack. SetEntity attaches an Aux_SkillLocate and sets the anti-hit base. Enter reads
 * follow settings from the scene's auto-mode setting, or uses defaults when no setting exists.
 */
using game.ai.entity;
using game.lua;
using game.manager;
using game.mono.data;
using game.mono.mono;

using pure.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.animation;

using UnityEngine;

namespace game.ai.auxliliary {

    public class Aux_Host : DataAuxilary, IAux_Data, IAux_Relation,IAuxInternalTick {
        /// <summary>
        /// Entry time per ActionMode, indexed by enum value; ActionMode values must stay below 20.
        /// </summary>
        private readonly double[] _modeTime = new double[20];
        private IModelEntity _entity;
        private ActionMode _mode;
        private const int ANTI_HIT = 4;
        private bool _isAttacking = false;
        private TargetCollection.Slot _focus;

        //** IAux_Data
        bool IAux_Data.canPush {
            get { return true; }
        }

        bool IAux_Data.canHitFly {
            get { return true; }
        }

        bool IAux_Data.showBloodFly {
            get { return true; }
        }

        HitMode IAux_Data.hitMode {
            get { return HitMode.Dead; }
        }

        float IAux_Data.dieAwayPossibility {
            get { return 0; }
        }

        public AssistData assist { get; private set; }

        public int pathFindLoopAdd { get; private set; }

        public bool executed { get; private set; }

        public double enterAttackTime { get; private set; }
        
        /// <summary>
        /// Only the first call sets AttackMode to 1, but every call refreshes enterAttackTime, so
        /// the ten-second timeout in Tick counts from the latest attack.
        /// </summary>
        void IAux_Data.EnterAttack () {
            if (!_isAttacking){
                _isAttacking = true;
                new AnimatorSetJob().SetInt(_entity, AnimatorType.AttackMode, 1);
            }
            enterAttackTime = _entity.time.time;
        }
        public override void SetEntity (IEntity en) {
            _entity = (IModelEntity) en;
            _entity.Attach(new Aux_SkillLocate());
            _entity.antiHit.SetBase(ANTI_HIT);
        }

        public override void Enter () {
            PlaceAutoModeSetting_Dll setting = SceneCenter.autoSetting;
            assist = setting ? setting.followData : AssistData.defaultV;
            pathFindLoopAdd = setting ? setting.playerPathFindLoopAdd : 0;
        }

        void ITicker.Tick (double now) {
            update_mode();
            update_focus();
            
            if (_isAttacking) {
                if (now - enterAttackTime > 10) {
                    _isAttacking = false;
                    new AnimatorSetJob().SetInt(_entity, AnimatorType.AttackMode, 0);
                }
            }
        }

        private void update_focus () {
            TargetCollection.Slot next = _entity.targets.GetSlot(TargetType.HostFocus);
            // On a change, Lua receives the focus entity's id and type, or -1 and type 0 when the
            // slot holds no entity.
            if (next.id != _focus) {
                _focus = next;
                IModelEntity entity = next.entity;
                long id = null != entity ? entity.id : -1;
                EntityType type = entity == null ? 0 : entity.entityType;
                BridgeCallLua.SetFocus(id, (int) type);
            }
        }

        private void update_mode () {
            ActionMode m = _entity.mode;
            if (m == _mode) {
                return;
            }
            // on_exit_mode runs before _mode changes and on_enter_mode runs after, so the entry
            // time is stamped on the new mode.
            on_exit_mode(_mode);
            _mode = m;
            on_enter_mode(_mode);
        }

        /// <summary>
        /// A null or inactive target gets the default relation. For NPC-type entities, the Broken
        /// flag makes them Enemy before any other check, and lacking the Npc flag in npcType yields
        /// the default. Other entities use their own relation, and the host entity itself is Self.
        /// </summary>
        public Relation GetRalationTo (IModelEntity target) {
            if (null == target || !target.active) {
                return default(Relation);
            }
            if ((target.entityType & EntityType.Npc) != 0) {
                NpcType type = target.npcType;
                if ((type & NpcType.Broken) != 0) {
                    return Relation.Enemy;
                }
                if ((type & NpcType.Npc) == 0) {
                    return default(Relation);
                }
                return target.relation;
            } else if (target != _entity) {
                return target.relation;
            } else {
                return Relation.Self;
            }
        }

        /// <summary>
        /// Sets _mode together with the entity's mode, so update_mode sees no change and
        /// on_enter_mode neither overwrites the given time nor runs its Dead or Execute handling.
        /// </summary>
        public void SetModeTime (ActionMode m, double time) {
            _modeTime[(int) m] = time;
            _mode = m;
            _entity.mode = m;
        }

        public double GetModeTime (ActionMode m) {
            return _modeTime[(int) m];
        }

        public int careerId {
            get { return BridgeCallEntity.careerId; }
        }

        private void on_enter_mode (ActionMode val) {
            _modeTime[(int) val] = _entity.time.time;
            // Entering Dead clears the HostFocus target; entering Execute sets executed, and
            // nothing in this class resets it.
            if (val == ActionMode.Dead) {
                _entity.targets.Set(TargetType.HostFocus, null);

            } else if (val == ActionMode.Execute) {
                executed = true;
            }

        }

        private void on_exit_mode (ActionMode val) { }

        /// <summary>
        /// Reading active syncs the mode first, so the result is current even between ticks.
        /// </summary>
        public bool active {
            get {
                update_mode();
                return _mode != ActionMode.Dead;
            }
        }
    }
}
