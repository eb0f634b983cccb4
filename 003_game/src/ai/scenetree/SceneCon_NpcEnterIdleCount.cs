/*
 * Succeeds when the host NPC's enterIdleCount meets the compare test against count. A host whose
 * data is not an Aux_Npc fails. The result is decided once at start.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.utils.enumeration;
using pure.utils.mathTools;
using CompStatus = pure.database.tree.CompStatus;

namespace game.ai.scenetree
{
    public sealed class SceneCon_NpcEnterIdleCount : SceneActBase
    {
       
        public ValueCompareType compare;
        public int count;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx= GetContext<DefaultContext>(input);
            var npc = input.host.data as Aux_Npc;
            if (npc != null)
            {
                // The idle count is the left operand: with enterIdleCount 2 and count 3, the test
                // is 2 Compare 3.
                ctx.status = npc.enterIdleCount.Compare(count, compare) ? CompStatus.COMPLETE : CompStatus.FAILURE;
            }
            else
            {
                ctx.status = CompStatus.FAILURE;
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = base.GetContext<DefaultContext>(input);
            return ctx.status.Get();
        }
    }
}
