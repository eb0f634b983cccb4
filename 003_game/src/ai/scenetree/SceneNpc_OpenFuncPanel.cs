/*
 * Opens a panel through the show function of the Lua table named panel, passing the host id.
 * Without waitClose, the call returns no value and the node succeeds. With waitClose, show must
 * return the panel name, which is used to fetch its mediator. The node then runs until that panel
 * has been seen open and has closed again.
 */
using game.mediator;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.stateMachine;

namespace game.ai.scenetree
{
    public sealed class SceneNpc_OpenFuncPanel : SceneActBase
    {
        private class Context : BTContext
        {
            internal MediatorCore view;

            internal bool alreadyOpen;
        }

        public string panel;

        public bool waitClose;

        public bool closeOnStop;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            if (!LuaManager.TryGet(panel, out var ent))
                throw new UnityEngine.UnityException("no lua panel found: " + panel);
            XLua.LuaFunction func = ent.Get<XLua.LuaFunction>("show");
            if (waitClose)
            {
                // An empty name throws, because without it there is no mediator to watch.
                string p = func.Func<long, string>(input.host.id);
                if (string.IsNullOrEmpty(p))
                {
                    throw new System.Exception($"{panel}.show must return the panel name");
                }

                ctx.view = PanelManager.GetMediator(p);
                ctx.alreadyOpen = ctx.view.active;
                ctx.status = CompStatus.RUNING;
            }
            else
            {
                func.Action(input.host.id);
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING && waitClose)
            {
                // alreadyOpen keeps the node from finishing before the panel appears: if the panel
                // opens a few ticks after show, the node runs until the panel is active once and
                // then inactive.
                if (ctx.view.active)
                {
                    ctx.alreadyOpen = true;
                }

                if (ctx.alreadyOpen && !ctx.view.active)
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            return ctx.status != CompStatus.COMPLETE ? BehaviorStatus.Running : BehaviorStatus.Success;
        }
    }
}
