/*
 * Parallel-selector composite specialized for scene input and output, with all behaviour
 * inherited.
 */
using pure.behavior;

namespace game.ai.scenetree
{
    public sealed class SceneComposite_ParallelSelector:BehaviorTree_ParallelSelector<SceneInput,SceneOutput>
    {
    }
}
