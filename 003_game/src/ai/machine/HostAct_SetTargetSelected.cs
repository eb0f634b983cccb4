/*
 * Sets or clears the selected variant of the current target's mode when that target is an NPC,
 * then succeeds straight away. The value field chooses the direction.
 */
#region using

using game.ai.entity;
using game.mono.data;
using pure.stateMachine.machine;
using pure.behavior;
using pure.database.tree;

#endregion

namespace game.ai.machine
{
    public class HostAct_SetTargetSelected : CpxAction
    {
        #region fields

        #region inputFields
        /// <summary>
        /// True turns Idle into IdleSelected and Execute into ExecuteSelected; false undoes those
        /// two changes.
        /// </summary>
        public bool value;
        #endregion        

        #endregion

        #region methods

        #region init

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity model = input.GetEntity<IModelEntity>();
            IModelEntity me = model.targets.Get(TargetType.Current);
            if (me != null)
            {
                select_npc(me);
            }
            base.GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
        }

        /// <summary>
        /// Only NPCs are affected, tested as a flag in the entity type. Modes outside the two
        /// handled pairs, such as the talk modes, are left as they are, and applying the same
        /// direction twice changes nothing the second time.
        /// </summary>
        private void select_npc(IModelEntity en)
        {
            if ((en.entityType & EntityType.Npc) == 0)
            {
                return;
            }

            if (value)
            {
                switch (en.mode)
                {
                    case ActionMode.Idle:
                    {
                        en.mode = ActionMode.IdleSelected;
                        break;
                    }
                    case ActionMode.Execute:
                    {
                        en.mode = ActionMode.ExecuteSelected;
                        break;
                    }
                }
            }
            else
            {
                switch (en.mode)
                {
                    case ActionMode.IdleSelected:
                    {
                        en.mode = ActionMode.Idle;
                        break;
                    }
                    case ActionMode.ExecuteSelected:
                    {
                        en.mode = ActionMode.Execute;
                        break;
                    }
                }
            }
        }

        #endregion

        #region run
        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
        #endregion

        #endregion
    }
}
