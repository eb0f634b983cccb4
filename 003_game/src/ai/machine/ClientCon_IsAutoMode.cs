/*
 * A transition condition that passes when "the entity's auto-mode flags overlap mode" equals
 * compare. A null entity, an entity that is not a model entity or one without Aux_AutoMode reads
 * as false, so with compare false the condition passes for all of them.
 */
using game.ai.client;
using game.ai.entity;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class ClientCon_IsAutoMode : CpxCondition
    {
        public AutoMode mode;
        public bool compare;

        private bool get_value(IComplexEntity en)
        {
            if (en == null)
            {
                return false;
            }

            var aux = en.GetAttach<Aux_AutoMode>();
            return aux != null && (aux.auto & mode) != 0;

        }


        protected override bool CheckValidate(in TransitionContext ctx)
        {
            return get_value(ctx.entity as IModelEntity) == compare;
        }
    }
}
