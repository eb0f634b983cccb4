/*
 * Puts the entity's operation into manual mode on start and again on every update, yet every
 * update returns Failure, so the node keeps asserting manual control while its parent sees it fail
 * each tick.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class ClientAct_KeepManual : CpxAction
    {
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            GetContext<RpxZero>(input).status = CompStatus.RUNING;
            var model = input.GetEntity<IModelEntity>();
            model.operation.StartManual();
        }


        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            model.operation.StartManual();
            return BehaviorStatus.Failure;
        }
    }
}
