/*
 * Applies a jump-path policy for one path and direction to the scene of a navigator found by
 * instance id, then completes at once.
 */
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.utils.memory;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SetJumpPath : SceneActBase
    {
        public int navId;
        public int path;
        public NavDirection dir;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            var nav = navId.InstanceIdToObject<game.physic.Navigator_Dll>();
            // Both the navigator and its navScene must exist; if either is missing, nothing
            // changes but the action still succeeds.
            if (nav && nav.navScene!=null) {
                nav.navScene.SetJumpPathPolicy(path, dir);
            }
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
