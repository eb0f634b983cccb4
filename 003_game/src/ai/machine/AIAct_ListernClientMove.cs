/*
 * Behaviour action that does nothing on start and reports Success on its first update, so it never
 * keeps the machine running.
 */
using pure.behavior;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_ListernClientMove : CpxAction
    {
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
