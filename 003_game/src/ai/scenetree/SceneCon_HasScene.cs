/*
 * Succeeds when SceneManager's record of entering sceneId equals compare, so compare=false tests
 * that the scene was never entered. The result is decided once at start.
 */
using game.scene;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public class SceneCon_HasScene : SceneActBase
    {
        public int sceneId;
        public bool compare;
        public bool debug;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = check() ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);

            // Any status other than Success, including one never set, reports Failed.
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Failure;
        }


        private bool check()
        {
            return SceneManager.HasEnterScene(sceneId) == compare;
        }
    }
}
