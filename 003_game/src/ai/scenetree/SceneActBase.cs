/*
 * Base type for scene behaviour tree nodes that use SceneInput and SceneOutput.
 */
using pure.behavior;

namespace game.ai.scenetree
{
    public abstract class SceneActBase : BehaviorTree<SceneInput, SceneOutput>
    {
       
    }
}
