/*
 * Sequence composite bound to the scene input and output types, with nothing added.
 */
using pure.behavior;

namespace game.ai.scenetree
{
    public sealed class SceneComposite_Sequence:BehaviorTree_Sequence<SceneInput,SceneOutput>
    {
        
    }
}
