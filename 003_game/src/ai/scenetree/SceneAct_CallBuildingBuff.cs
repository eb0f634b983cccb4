/*
 * Triggers the given building buff phase for the host entity's id through the skill bridge as soon
 * as the node starts, then completes. OnUpdate only reports Success and makes no further call.
 */
using game.ai.entity;
using game.ai.firefx;
using game.lua;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_CallBuildingBuff : SceneActBase
    {
        public game.ai.firefx.BuffPhase phase;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            BridgeSkillUtils.CallBuildBuff(input.host.id, phase);
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }

}
