/*
 * Reports to Lua that the host has finished a path, then completes. path is a Unity instance id
 * resolved to a PathWayPoint_Dll, and the waypoint's own id, not the instance id, is what gets
 * sent.
 */
using game.lua;
using game.mono.mono;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.debug;
using pure.utils.memory;

namespace game.ai.scenetree
{
    public sealed class SceneAct_CallPathFinish : SceneActBase
    {
        public int path;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var p = GameObjectUtils.InstanceIdToObject<PathWayPoint_Dll>(path);
            if (p)
            {
                BridgeCallLua.PathFinish(input.host.id, p.id);
            }
            else
            {
                // A lost waypoint is only logged, and the node still completes.
                GlobalLogger.Error($"CallPathFinish:path{path} lost");
            }
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }

}
