/*
 * Resolves targetObj against the host and stores it in output.fxTarget, where SceneAct_PlayFx
 * reads it to aim effects at that entity instead of at a random point.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SetFxTarget : SceneActBase
    {
        public TargetObject targetObj;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            IModelEntity target;
            // A target that is not a model entity raises an exception instead of producing a
            // failure status.
            if (!targetObj.TryGet<IModelEntity>(input.host, out target)) {
                throw new UnityException(string.Format("{0} is not IModelEntity", targetObj));
            }
            output.fxTarget = target;
            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
