/*
 * Condition that looks only at the task returned by HostTaskManager.Peek and tests its type; tasks
 * behind it are not considered.
 */
using pure.stateMachine.machine;

namespace game.ai.machine.condition.host
{
    public class AICon_HasTask : CpxCondition
    {
        public HostTaskType type;
        public bool         compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var          task  = HostTaskManager.Peek();
            bool hasTask = task != null && task.type == type;
            return compare == hasTask; 
        }
    }
}
