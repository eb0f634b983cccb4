/*
 * Condition checking whether the entity's target of the chosen type is in targetMode, which
 * defaults to Dead, matched against compare.
 */
using game.ai.entity;
using game.mono.data;
using pure.database;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.core
{
    public class AICon_TargetMode : CpxCondition
    {
        public bool compare;
        public ActionMode targetMode = ActionMode.Dead;
        public TargetType type;
        public EntityType entityType;

        /// <summary>
        /// A missing or disposed target, or one whose entity type shares no bit with entityType,
        /// counts as not in the mode, so compare false then succeeds.
        /// </summary>
        private bool is_mode(IModelEntity self)
        {
            var st = self.targets.Get(type);
            if (st == null || st.isDisposed)
            {
                return false;
            }

            if ((st.entityType & entityType) == 0)
            {
                return false;
            }
            return (st.mode == targetMode);
        }
        
        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var     model  = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }
            return is_mode(model) == compare;
        }
    }
}
