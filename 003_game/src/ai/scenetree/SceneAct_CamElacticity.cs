/*
 * Sets the camera controller's elaticity once at start and succeeds immediately. With no
 * controller it still succeeds.
 */
using game.manager;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneAct_CamElacticity : SceneActBase
    {
        public float elaticity;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            if (SceneCenter.camCtrl != null)
            {
                SceneCenter.camCtrl.elaticity = elaticity;
            }

            // The step is marked successful in OnStart, so the fixed Success from OnUpdate agrees
            // with the context.
            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
