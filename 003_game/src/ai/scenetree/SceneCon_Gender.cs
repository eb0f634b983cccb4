/*
 * Succeeds when the gender from BridgeCallEntity equals the integer value of gender, and fails
 * otherwise. The result is decided once in OnStart.
 */
using game.ai.entity;
using game.lua;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneCon_Gender : SceneActBase
    {
        public Gender gender;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            // The enum is cast to int, so its numeric values must match the values the bridge
            // returns.
            context.status = BridgeCallEntity.gender == (int) gender ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            return context.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }
    }
}
