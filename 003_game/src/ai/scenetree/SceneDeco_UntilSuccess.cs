/*
 * Scene-typed until-success and until-failure decorators; both inherit their base behaviour
 * unchanged.
 */
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneDeco_UntilSuccess:BehaviorDeco_UntilSucess<SceneInput, SceneOutput>
    {
        
    }
    public sealed class SceneDeco_UntilFailure:BehaviorDeco_UntilFailure<SceneInput,SceneOutput>
    {
        
    }
}
