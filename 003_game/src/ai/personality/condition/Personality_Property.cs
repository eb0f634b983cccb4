/*
 * Tests a stat of the host, or of one side of the current attack message, against a configured
 * value. An inactive or missing subject fails. A subject under chaos skips the stat and succeeds
 * about half the time, using its own random value.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.ai.personality.message;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.utils.enumeration;
using System;
using pure.utils.mathTools;

namespace game.ai.personality.condition
{
    public class Personality_Property : PersonalityBase
    {
        /// <summary>
        /// Key passed to the subject's property collection.
        /// </summary>
        public int propertyId;
        public ActionTarget targetType;
        public ValueCompareType compare;
        /// <summary>
        /// Right-hand operand of the comparison chosen by compare.
        /// </summary>
        public float value;

        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            IModelEntity me = input.host;
            // Any target other than Self needs an attack message in input.message, so this node
            // must come after one that sets it; without one it throws.
            if (targetType != ActionTarget.Self)
            {
                Message_Attack message = input.message as Message_Attack;
                if (message == null) throw new Exception(string.Format("targetType {0} require attack message", targetType));
                // ActivePart takes the attacking side (sideA); every other non-Self value takes
                // the attacked side (sideB).
                me = targetType == ActionTarget.ActivePart ? message.sideA : message.sideB;
            }
            if (me == null || !me.active)
                return BehaviorStatus.Failure;

            // While chaos is set, the stat is never checked: a random value under 0.5 succeeds,
            // and anything else fails.
            if ((me.buffMode & BuffControlMode.Chaos) != 0) //混乱
            {
                if (me.nextRandom < 0.5f)
                    return BehaviorStatus.Success;
            }
            else if (me.propertyCollection.Get(propertyId).Compare(value, compare))
                return BehaviorStatus.Success;

            return BehaviorStatus.Failure;
        }
    }
}
