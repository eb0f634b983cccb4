/*
 * Tests once, on start, whether the entity's terrain flags overlap the chosen layers, and updates
 * only repeat that stored result.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class ClientAct_TerrainCheck : CpxAction
    {
        public TerrainLayer mode;
        public bool value;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var em = input.GetEntity<IModelEntity>();
            var ctx = GetContext<RpxZero>(input);
            var v = (em.terrain & mode) != 0;
            // If any bit of mode is set in terrain and value is true, the node succeeds; with
            // value false the same terrain gives Failure.
            ctx.status = v == value ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return GetContext<RpxZero>(input).status.Get();
        }
    }
}
