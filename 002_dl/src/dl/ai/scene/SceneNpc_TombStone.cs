/*
 * Scene node that finishes at once: OnStart marks the context Done and OnUpdate always returns
 * Success. Its prefab and duration fields are set on the node.
 */
namespace dl.ai.scene
{
    using game.ai.scenetree;
    using pure.behavior;
    using pure.database.tree;

    public sealed class SceneNpc_TombStone : SceneActBase
    {
        public string prefab;
        public float duration;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
