/*
 * Shows or hides the grouped interface through MediatorGroup according to show, completing in the
 * same start call; OnUpdate always returns Success.
 */
using game.mediator;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneAct_UIShowHide : SceneActBase
    {
        public bool show; 
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.COMPLETE;
            MediatorGroup.SetVisible(show);
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }

}
