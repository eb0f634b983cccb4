/*
 * Detaches the sequence's camera point. It clears input.cameraTarget, disposes the old
 * CameraTarget so it leaves the camera controller, and then succeeds.
 */
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneAct_CamRelease : SceneActBase
    {
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);

            var ct = input.cameraTarget;
            // The field is cleared before Dispose, so the input never holds a disposed target.
            input.cameraTarget = null;

            if (ct != null)
            {
                ct.Dispose();
            }

            context.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
