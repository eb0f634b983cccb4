/*
 * Succeeds when the result of comparing the host's action mode with mode equals value, so
 * value=false tests that the host is not in that mode. The result is fixed at start.
 */
using game.mono.data;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneCon_ActionMode : SceneActBase
    {
        public ActionMode mode;
        public bool value;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            var isMode = input.host.mode == mode;
            ctx.status = isMode == value ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            // OnUpdate only reports the outcome decided in OnStart.
            return context.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }
    }
}
