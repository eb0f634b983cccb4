/*
 * Opens a named panel for the host id and keeps running while the panel's mediator reports active,
 * then succeeds and clears the context.
 */
using game.mediator;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SpeakPanel : SceneActBase
    {
        public string panel;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.med = PanelManager.Open(panel, input.host.id, null);
            if (ctx.med != null) {
                ctx.opened = ctx.med.active;
                ctx.status = CompStatus.RUNING;
            } else {
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (!ctx.opened) {
                if (ctx.med != null && !ctx.med.active) {
                    return BehaviorStatus.Running;
                }
                ctx.opened = true;
            }
            // The panel counts as closed once the mediator turns inactive or its reference is
            // gone.
            if (ctx.med != null && ctx.med.active) {
                return BehaviorStatus.Running;
            }
            // Reset here so that the next run of the node starts from a fresh Open.
            ctx.med = null;
            ctx.opened = false;
            return BehaviorStatus.Success;
        }

        private class Context : BTContext
        {
            internal GameMediator med;
            internal bool opened;

            protected override void Clean()
            {
                base.Clean();
                med = null;
                opened = false;
            }
        }
    }

}
