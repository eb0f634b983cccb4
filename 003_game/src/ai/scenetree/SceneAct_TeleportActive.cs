/*
 * Sets the active flag on a Teleport_Dll found by instance id and succeeds at once; an id that
 * resolves to nothing is skipped.
 */
using game.mono.mono;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;

namespace game.ai.scenetree
{
    public sealed class SceneAct_TeleportActive : SceneActBase
    {
        public int teleport;
        public bool active;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            var obj = teleport.InstanceIdToObject<Teleport_Dll>();
            if (obj) {
                // Nothing in this action restores the previous value when it ends or is stopped.
                obj.activeValue = active;
            }
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
