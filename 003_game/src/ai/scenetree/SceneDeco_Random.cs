/*
 * Supplies the random-branch decorator with its roll, taken from the host's nextRandom value.
 */
using pure.behavior;

namespace game.ai.scenetree
{
    public sealed class SceneDeco_Random : BehaviorDeco_Random<SceneInput, SceneOutput>
    {
        protected override float GetRandom(SceneInput input)
        {
            return input.host.nextRandom;
        }
    }
}
