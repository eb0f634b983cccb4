/*
 * Condition checking whether the entity has a usable target of the chosen type, matched against
 * compare; non-model entities give false.
 */
using game.ai.entity;
using game.ai.firefx;
using game.mono.data;
using pure.database;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils.debug;

namespace game.ai.machine.condition.core
{
    public class AICon_HasTarget : CpxCondition
    {
        public bool         compare;
        public TargetType   type;
        public EntityType      entityType;
        public bool            includeExecute;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var    model = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }

            return check_target(model) == compare;
        }

        /// <summary>
        /// A target counts only when it exists, is not disposed, is not in Dead, Cropse or Rebirth
        /// mode, and shares a bit with entityType; in Execute mode it also needs its Executor slot
        /// to hold this entity's id.
        /// </summary>
        private bool check_target(IModelEntity model)
        {
            var st = model.targets.Get(type);
            if (st == null || st.isDisposed)
            {
                return false;
            }

            var sm = st.mode;
            if (sm == ActionMode.Dead || sm == ActionMode.Cropse || sm == ActionMode.Rebirth)
            {
                return false;
            }
            if (sm == ActionMode.Execute)
            {
                if (st.targets.GetSlot(TargetType.Executor) != model.id)
                {
                    return false;
                }
            }
            return (st.entityType & entityType) != 0;
        }
    }
}
