/*
 * On start, clears the character's attack collection and removes its buffs from BuffCollection,
 * then succeeds on the first update.
 */
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using game.ai.entity;

namespace game.ai.machine
{
    public class HostAct_Dead : CpxAction
    {
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
            var model = input.GetEntity<IModelEntity>();
            // Both clean-ups run once, before any update, because all the work sits in OnStart.
            model.attackCollection.Clear();
            BuffCollection.Remove(model);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
