/*
 * Opens a panel by name through PanelManager, passing the host id, and can wait until it closes.
 * The context keeps the mediator, and closeOnStop is copied into autoClose, so cleaning the
 * context hides the panel. A panel that fails to open logs an error and the node succeeds.
 */
using game.mediator;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.debug;

namespace game.ai.scenetree
{
    public sealed class SceneNpc_OpenPanel : SceneActBase
    {
        private class Context : BTContext
        {
            internal MediatorCore view;

            internal bool alreadyOpen;

            internal bool autoClose;

            /// <summary>
            /// Hides the panel only when autoClose is set and a mediator is held, then forgets the
            /// mediator.
            /// </summary>
            protected override void Clean()
            {
                base.Clean();
                if (this.view != null && autoClose)
                {
                    this.view.Hide();
                }

                this.view = null;
                this.alreadyOpen = false;
            }
        }

        public string panel;

        public bool waitClose;

        public bool closeOnStop;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.view = PanelManager.Open(panel, input.host.id);
            ctx.autoClose = closeOnStop;
            if (ctx.view == null)
            {
                ctx.status = CompStatus.COMPLETE;
                GlobalLogger.Error($"panel {panel} lost");
                return;
            }

            if (waitClose)
            {
                ctx.alreadyOpen = ctx.view.active;
                ctx.status = CompStatus.RUNING;
            }
            else
            {
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING && waitClose)
            {
                if (ctx.view.active)
                {
                    ctx.alreadyOpen = true;
                }

                // Success needs the panel to be open and then closed. A panel that was active at
                // start, or becomes active later, finishes the node on the first tick it is
                // inactive.
                if (ctx.alreadyOpen && !ctx.view.active)
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            return ctx.status != CompStatus.COMPLETE ? BehaviorStatus.Running : BehaviorStatus.Success;
        }
    }
}
