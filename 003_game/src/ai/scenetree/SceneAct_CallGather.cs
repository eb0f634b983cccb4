/*
 * Reports a gather action for the host entity's id to Lua when the node starts, and completes at
 * once; OnUpdate always returns Success.
 */
using game.ai.entity;
using game.lua;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_CallGather : SceneActBase
    {
        
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            BridgeCallLua.Collect(input.host.id);
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
