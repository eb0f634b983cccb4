/*
 * Scene-tree action that passes its pool, content and prefab fields to LogManager.Log once on
 * start, with null as the last argument. It then marks the context COMPLETE, so updates return
 * Success.
 */
using game.ai.scenetree;
using game.ui;
using pure;
using pure.utils.memory;
using pure.database.tree;

using pure.behavior;

namespace dl.ai.scene
{
    public sealed class SceneAct_FlyText : SceneActBase
    {
        public int pool;
        public string content;
        public string prefab;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            
            LogManager.Log(pool, content, prefab, null);
            context.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;

        }
    }
}
