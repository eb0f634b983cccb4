/*
 * Completes the revive-wait node at start. OnStart sets the context Done, and OnUpdate returns
 * Success when Done and Running otherwise, so the node succeeds on its first update.
 */
namespace dl.ai.scene
{
    using game.ai.scenetree;
    using pure.behavior;
    using pure.database.tree;

    public sealed class SceneAct_NpcWaitResurrection : SceneActBase
    {
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return GetContext<DefaultContext>(input).status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
