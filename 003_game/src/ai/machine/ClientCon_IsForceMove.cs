/*
 * A transition condition that passes when "the entity's operation receiver is force-moving" equals
 * compare. A null entity or receiver reads as not moving, so with compare false the condition
 * passes for entities that have no receiver.
 */
using game.ai.client;
using game.ai.entity;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class ClientCon_IsForceMove : CpxCondition
    {
        public AutoMode mode;
        public bool compare;

        private static bool get_value(IModelEntity en)
        {
            if (null == en)
            {
                return false;
            }
            var aux = en.operation.receiver;
            return aux != null && aux.forceMoving;
        }


        protected override bool CheckValidate(in TransitionContext ctx)
        {
            return get_value(ctx.entity as IModelEntity) == compare;
        }
    }
}
