/*
 * Scene-tree action that shows or hides the host's HudLabel attachments according to show. It
 * stays Running until at least one HudLabel with a transform exists, sets every such label's
 * GameObject active or inactive, and then returns Success.
 */
using dl.entity.label;
using game.ai.scenetree;
using pure;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;

namespace dl.ai.scene
{
    public sealed class SceneAct_HudShowHide : SceneActBase
    {
        class Context : BTContext
        {

        }
        public bool show;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);

            context.status = CompStatus.WAIT;

        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            var label = input.host.GetAttachs<HudLabel>();
            if (label.Length!=0)
            {
                foreach (var x in label)
                {
                    
                    // Labels whose transform is still null are skipped; only a label that was
                    // actually toggled marks the action COMPLETE.
                    if(x.transform != null)
                    {
                        x.transform.gameObject.SetActive(show);
                        context.status = CompStatus.COMPLETE;
                    }
                }
            }
            if (context.status == CompStatus.COMPLETE)
            {
                return BehaviorStatus.Success;
            }
            return BehaviorStatus.Running;
        }
    }
}
