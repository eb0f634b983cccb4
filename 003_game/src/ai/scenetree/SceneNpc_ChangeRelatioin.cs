/*
 * Sets the host's relation to the configured value, Enemy unless changed, and completes with
 * success at once.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneNpc_ChangeRelatioin : SceneActBase
    {
        public Relation relation = Relation.Enemy;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            input.host.relation = relation;
            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
