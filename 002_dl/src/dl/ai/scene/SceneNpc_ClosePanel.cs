/*
 * Closes a named panel for the host entity from a scene-tree node and finishes in the same start
 * step. PanelManager.Close receives the host id along with the panel name. When it returns no
 * mediator, an error is logged and the node still counts as done.
 */
namespace dl.ai.scene
{
    using game.ai.scenetree;
    using game.mediator;
    using pure.behavior;
    using pure.database.tree;
    using pure.utils.debug;

    public sealed class SceneNpc_ClosePanel : SceneActBase
    {
        public string panel;

        private sealed class Context: BTContext
        {
            internal MediatorCore view;
            internal bool alreadyClose;
            protected override void Clean()
            {
                base.Clean();
                view = null;
                alreadyClose = false;
            }

        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.view = PanelManager.Close(panel,input.host.id);
            if (ctx.view == null)
            {
                ctx.status = CompStatus.COMPLETE;
                GlobalLogger.Error(string.Format("panel {0} lost",panel));
                return;
            }       
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                if (!ctx.view.active)
                {
                    ctx.alreadyClose = true;
                    ctx.status =CompStatus.COMPLETE;
                }
            }

            // Success once Done, Running otherwise.
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
