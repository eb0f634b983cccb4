/*
 * State-machine action that sets its progress context Done at start and always reports Success, so
 * it completes on its first update with no other effect.
 */
namespace dl.ai.machine
{
    using pure.database.tree;
    using pure.behavior;
    using pure.stateMachine.machine;

    public class AIAct_FightRobot: CpxAction
    {
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
             base.GetContext<RpxProgress>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
