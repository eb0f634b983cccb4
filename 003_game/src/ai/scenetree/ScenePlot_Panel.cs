/*
 * Plays a sequence of dialogue lines, held as ScenePlot_PanelContent children, through a Lua speak
 * panel. OnStart shows the panel and subscribes process_next to the scene runner's advance event.
 * Each call to process_next shows the next child meant for the current hero and sets a due time.
 * OnUpdate calls process_next again once that time passes, so lines advance either on request or
 * by timer. After the last child the panel is hidden and the node succeeds; quick mode ends it at
 * once.
 */
using game.lua;
using game.mediator;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.fileTools;
using System;
using UnityEngine;
using XLua;

namespace game.ai.scenetree
{
    public sealed class ScenePlot_Panel : SceneActBase, IDistributor
    {
        public string luaFile;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            // A skipped scene neither shows the panel nor subscribes, so there is nothing to undo
            // later.
            if (input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            var name = string.IsNullOrEmpty(luaFile) ? "PlotSpeakPanel_Mission" : FileTools.GetFileName(luaFile);
            if (!LuaManager.TryGet(name, out LuaTable table))
                throw new Exception($"Lua file lost: {name}");
            ctx.panel = table.Cast<IPlotSpeakPanel>();
            ctx.med = PanelManager.GetMediator(ctx.panel.getPanel());
            ctx.started = false;
            var plot = input.plot;
            if (!plot) throw new Exception("Plot lost");
            ctx.panel.show(plot.plotId, plot.canQuick, plot.canProcess);
            input.runner.processNext.AddListener(process_next);
            ctx.status = CompStatus.RUNING;
        }
        private void process_next(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            // While the panel's mediator is inactive nothing advances. OnUpdate retries on every
            // tick where now is past duetime. Once set, started stays true for the rest of this
            // run.
            if (ctx.med.active) ctx.started = true;
            if (!ctx.started) return;
            if (ctx.currentIndex >= numChildren)
            {
                quick_finish(ctx, input);
                return;
            }
            ScenePlot_PanelContent content = null;
            int heroId;
            // Skips children meant for another hero: heroId -1 matches everyone, and any other
            // value must equal BridgeCallEntity.heroId. Running past the last child ends the node.
            do
            {
                if (ctx.currentIndex >= numChildren)
                {
                    quick_finish(ctx, input);
                    return;
                }
                content = GetChildAt(ctx.currentIndex) as ScenePlot_PanelContent;
                if (content == null) throw new UnityException($"child at {ctx.currentIndex} is no plot panel content");
                ctx.currentIndex++;
                heroId = content.heroId;
            } while (heroId != -1 && heroId != BridgeCallEntity.heroId);
            var du = content.duration + content.interval;
            // A line whose duration plus interval is not positive never times out and waits for an
            // advance request.
            if (du <= 0) du = float.PositiveInfinity;
            // Example: duration 2, interval 1 and now 10 give a due time of 13.5, since half a
            // second is added to every line.
            ctx.duetime = input.now + du + 0.5;
            ctx.panel.talk(content.ToLua());
        }
        private void quick_finish(Context ctx, SceneInput input)
        {
            ctx.status = CompStatus.COMPLETE;
            input.runner.processNext.RemoveListener(process_next);
            // Used both for the normal end after the last line and for a skip, so the listener is
            // dropped and the panel hidden in either case.
            ctx.panel.hide();
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                if (input.mode == ProcessMode.Quick)
                {
                    quick_finish(ctx, input);
                }
                else
                {
                    if (input.now >= ctx.duetime) process_next(input, output);
                }
            }
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        protected override void OnStop(SceneInput input, SceneOutput output)
        {
            if (input.runner != null) input.runner.processNext.RemoveListener(process_next);
        }

        void IDistributor.FindRunning(IBehaviorInput input, System.Collections.Generic.Dictionary<int, TreeCore> to)
        {
            if (!(input is SceneInput si)) return;
            // currentIndex already points past the line on screen, so the running child is the one
            // before it; an index outside the children reports nothing.
            var cidx = GetContext<Context>(si).currentIndex - 1;
            if (cidx < 0 || cidx >= numChildren) return;
            var child = GetChildAt(cidx);
            if (child != null && !to.ContainsKey(child.hierarchyId))
                to.Add(child.hierarchyId, child);
        }

        private class Context : BTContext
        {
            internal int currentIndex;
            internal double duetime;
            internal IPlotSpeakPanel panel;
            internal MediatorCore med;
            internal bool started;

            /// <summary>
            /// The Lua panel, the mediator, the started flag and the line position are reset here.
            /// </summary>
            protected override void Clean()
            {
                base.Clean();
                panel = null;
                med = null;
                started = false;
                currentIndex = 0;
                duetime = 0;
            }
        }
    }

}
