/*
 * Shows a plot announcement through a Lua-backed panel for a set time and then hides it. OnStart
 * looks up the script table and casts it to IPlotAnnouncePanel. It then fetches the mediator for
 * the panel that table names and shows langTxt. OnUpdate hides the panel and completes once the
 * elapsed time exceeds time.
 */
namespace dl.ai.scene
{
    using System;
    using XLua;
    using pure.lua;
    using game.ai.scenetree;
    using pure.behavior;
    using pure.database.tree;
    using game.mediator;
    using pure.utils.fileTools;



    public sealed class ScenePlot_Announce : SceneActBase
    {
        public string luaFile;
        /// <summary>
        ///运行时间
        /// </summary>
        public double time = 0;
        public string langTxt=string.Empty;
        private sealed class Context : BTContext
        {
            internal int currentIndex;
            internal double duetime;
            internal IPlotAnnouncePanel panel;
            internal MediatorCore med;
            internal bool started;
            internal double startTime;

            protected override void Clean()
            {
                base.Clean();
                panel = null;
                med = null;
                started = false;
                startTime = 0;
            }
        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var c = GetContext<Context>(input);
            // An empty luaFile falls back to "PlotAnnounceMediator_Main"; otherwise only the
            // file-name part of the path is used as the Lua name.
            var fileName = string.IsNullOrEmpty(luaFile) ? "PlotAnnounceMediator_Main" : FileTools.GetFileName(luaFile);
            if (!LuaManager.TryGet(fileName, out LuaTable table))
            {
                // A missing script aborts the start with an exception instead of failing the node.
                throw new Exception(string.Format("Lua file lost: {0}", fileName));
            }
            c.panel = table.Cast<IPlotAnnouncePanel>();
            c.med = PanelManager.GetMediator(c.panel.getPanel());
            c.started = false;

            c.panel.show(langTxt);

            
            c.startTime = input.now;
            c.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var c = GetContext<Context>(input);

            if (c.status == CompStatus.RUNING)
            {
                // The comparison is strictly greater, so with time 0 the panel hides on the first
                // update after the clock has moved past the start.
                if (input.now - c.startTime > time)
                {
                    c.panel.hide();
                    c.status = CompStatus.COMPLETE;
                }
            }

            // Running is reported while the announcement is still showing.
            return c.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
