/*
 * Puts the entity's operation into manual mode on start and again on every update, and stays
 * Running, so the node keeps asserting manual control until its state is left.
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
            return GetContext<RpxZero>(input).status.Get();
        }
    }
}
