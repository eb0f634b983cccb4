/*
 * Scene-typed wait decorator that takes its random samples from the host and skips the wait
 * entirely in offline mode.
 */
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneDeco_Wait:BehaviorDeco_Wait<SceneInput, SceneOutput>
    {
        protected override float GetRandom(SceneInput input)
        {
            return input.host.nextRandom;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            if (input.mode == ProcessMode.Quick) {
                // The status is stored on the context as well as returned, so both agree that the
                // wait has finished.
                SetStatus(input,CompStatus.COMPLETE);
                return BehaviorStatus.Success;
            }
            return base.OnUpdate(input, output);
        }
    }
}
