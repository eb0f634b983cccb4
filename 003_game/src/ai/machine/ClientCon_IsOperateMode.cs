/*
 * A transition condition that passes when "the entity's opMode equals mode" matches compare; a
 * null entity or one that is not a model entity counts as not equal.
 */
using game.ai.client;
using game.ai.entity;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class ClientCon_IsOperateMode : CpxCondition
    {
        public OperateMode mode;
        public bool compare;

        private bool get_value(IModelEntity en)
        {
            return null != en && en.opMode == mode;
        }


        protected override bool CheckValidate(in TransitionContext ctx)
        {
            return get_value(ctx.entity as IModelEntity) == compare;
        }
    }
}
