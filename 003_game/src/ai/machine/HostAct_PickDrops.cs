/*
 * Picks up the drop held as the entity's current target in a single step and always succeeds. A
 * host picks the drop up for itself. Any other entity picks it up on behalf of its follow target
 * and then clears its own current target.
 */
#region using

using game.ai.entity;
using game.mono.data;
using pure.database.tree;
using pure.stateMachine.machine;
using UnityEngine;
using pure.behavior;
using pure.physic;

#endregion

namespace game.ai.machine
{
    public class HostAct_PickDrops : CpxAction
    { 
        #region methods

        #region init

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity me = input.GetEntity<IModelEntity>();
            var drop = me.targets.Get(TargetType.Current);
            if (drop != null)
            {
                pick_drop(me, drop);
            }
            base.GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
        }

        /// <summary>
        /// Nothing happens when a non-host has no follow target, or when the target's data is not
        /// an Aux_Drop. The pick occurs only when the drop's default check passes for the picker.
        /// For non-hosts that reach the end, the current target is cleared even if the check
        /// failed.
        /// </summary>
        private static void pick_drop(IModelEntity model, IModelEntity en)
        {
            IModelEntity p = model;
            bool need_clear_if_not_be = false;
            if (!p.isHost)
            {
                p = model.targets.Get(TargetType.Follow);
                need_clear_if_not_be = true;
            }

            if (p == null)
            {
                return;
            }

            if (!(en.data is Aux_Drop d))
            {
                return;
            }

            if (d.Check(p, DropCheckMode.Default))
            {
                d.Pick(p);
            }
            
            if (need_clear_if_not_be)
            {
                model.targets.Set(TargetType.Current, null);
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
        #endregion

        #endregion
    }
}
