/*
 * Condition comparing one of the entity's runtime properties with targetValue using compareMode;
 * non-model entities give false.
 */
using game.ai.entity;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils.enumeration;
using pure.utils.mathTools;

namespace game.ai.machine.condition.core
{
    public class AICon_RuntimeParameter : CpxCondition
    {
        public int paramType;
        public ValueCompareType compareMode;
        public ValueMethod      valueType;
        public int denominatorType;
        public float targetValue;
        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var model = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }

            var targetPropertySection = model.propertyCollection;
            var value       = targetPropertySection.Get(paramType);
            // In percent mode the value is divided by another property from the same collection:
            // 30 over 120 gives 0.25, so Less against 0.3 is true.
            if (valueType == ValueMethod.Percent)
            {
                var denominatorSection = model.propertyCollection;
                var denominator        = denominatorSection.Get(denominatorType);
                value /= denominator;
            }
            
            return  value.Compare(targetValue, compareMode);
        }
    }
}
