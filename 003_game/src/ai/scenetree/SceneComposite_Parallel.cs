/*
 * Parallel composite typed for scene input and output; it adds nothing to its base.
 */
using pure.behavior;

namespace game.ai.scenetree
{
    public sealed class SceneComposite_Parallel:BehaviorTree_Parallel<SceneInput, SceneOutput>
    {
    }
}
