/*
 * Opens the host's drop box through the Lua bridge once the host, seen as a complex entity, has a
 * runtime controller. OnStart only marks the node Running. Each OnUpdate checks for the
 * controller, makes the call once and then reports the stored status.
 */
using game.lua;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.debug;

namespace game.ai.scenetree
{
    public sealed class SceneNpc_OpenDropBox : SceneActBase
    {
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            DefaultContext context = GetContext<DefaultContext>(input);
            context.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            DefaultContext ctx = GetContext<DefaultContext>(input);
            if (ctx.status == CompStatus.RUNING && input.host.runtimeController != null)
            {
                BridgeCallLua.OpenDropBox(input.host);
                ctx.status = CompStatus.COMPLETE;
            }

            return ctx.status.Get();
        }
    }
}
