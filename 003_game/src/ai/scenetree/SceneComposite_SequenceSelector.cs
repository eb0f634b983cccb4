/*
 * Sequence-selector composite typed for scene input and output; it inherits its behaviour
 * unchanged.
 */
using pure.behavior;

namespace game.ai.scenetree
{
    public sealed class SceneComposite_SequenceSelector:BehaviorTree_SequenceSelector<SceneInput, SceneOutput>
    {
    }
}
