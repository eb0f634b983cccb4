/*
 * Asks Lua to perform a random teleport of the host entity with moduleId, then completes. OnUpdate
 * reports Success because the status is always Complete after start.
 */
using game.ai.entity;
using game.lua;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneAct_RandomTeleport : SceneActBase
    {
        public int moduleId;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            BridgeCallLua.RandomTeleport(input.host.id, moduleId);
            ctx.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Failure;
        }
    }

}
