/*
 * Condition true when HostTaskManager has a task at its head, matched against compare; the entity
 * is ignored.
 */
using pure.stateMachine.machine;

namespace game.ai.machine.condition.host
{
    public class AICon_HasAnyTask : CpxCondition
    {
        public bool compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            bool hasTask = HostTaskManager.Peek() != null;
            return compare == hasTask;
        }
    }
}
