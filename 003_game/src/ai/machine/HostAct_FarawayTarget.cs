/*
 * Drops the host's current and focus targets when they become inactive or too far, on every
 * update. is_too_far treats a target as near while the host is inside the target's nearby range.
 * Otherwise it measures distance to the target's side position when it has one, or to the target
 * itself. A far NPC current target is only switched from IdleSelected to Idle and stays in the
 * slot, while a far non-NPC is cleared. The focus is also cleared as soon as it is no longer an
 * enemy.
 */
using UnityEngine;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using game.ai.entity;
using game.mono.data;
using game.mono.range;
using game.physic;
using game.manager;
using pure.stateMachine;
using pure.utils.mathTools;

namespace game.ai.machine
{
    public class HostAct_FarawayTarget : CpxAction
    {
        /// <summary>
        /// Default limit; for the focus check, the scene's maxFocusRange replaces it when an auto
        /// setting exists.
        /// </summary>
        public float distance;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.RUNING;
        }

        private static void clear_target(IModelEntity model, TargetType t)
        {
            model.targets.Set(t, null);
        }

        private bool is_too_far(IMovable model, IModelEntity en, bool placeSetting)
        {
            var nearby = en.nearbyData;
            if (nearby != null && nearby.range.InRange(model.position, en.position))
            {
                return false;
            }

            var side = en.GetAttach<IAuxSidePosition>();
            float d;
            if (side == null)
            {
                d = en.DistanceTo(model);
            }
            else
            {
                // Flat distance from the side attachment's position, ignoring height.
                d = VectorMath.ToVec2(model.position - side.position).magnitude;
            }

            float f = distance;
            if (placeSetting)
            {
                var setting = SceneCenter.autoSetting;
                if (setting)
                {
                    f = setting.maxFocusRange;
                }
            }
            // At or beyond the limit counts as far: with distance 10, a target exactly 10 away is
            // far.
            return (d >= f);
        }

        private void check_current(IModelEntity self)
        {
            var another = self.targets.Get(TargetType.Current);
            if (another == null)
            {
                return;
            }

            if (!another.active)
            {
                clear_target(self, TargetType.Current);
                return;
            }

            if (!is_too_far(self, another, false))
            {
                return;
            }

            // NPC targets keep the Current slot when far; only their selected idle mode is reset.
            if ((another.entityType & EntityType.Npc) != 0)
            {
                if (another.mode == ActionMode.IdleSelected)
                {
                    another.mode = ActionMode.Idle;
                }
            }
            else
            {
                clear_target(self, TargetType.Current);
            }
        }

        private void check_focus(IModelEntity self)
        {
            var enemy = self.targets.Get(TargetType.HostFocus);
            if (enemy == null)
            {
                return;
            }

            if (!enemy.active)
            {
                clear_target(self, TargetType.HostFocus);
                return;
            }

            // Any relation other than exactly Enemy clears the focus.
            if (self.GetRelationTo(enemy) != Relation.Enemy)
            {
                clear_target(self, TargetType.HostFocus);
                return;
            }

            if (is_too_far(self, enemy, true))
            {
                clear_target(self, TargetType.HostFocus);
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            // Current is checked before the focus; neither check depends on the other.
            check_current(model);
            check_focus(model);
            return BehaviorStatus.Running;
        }
    }
}
