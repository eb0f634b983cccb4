/*
 * Shows or hides the cutscene film screen through a Lua table cast to IPlotPanel, and completes
 * within the same start call. With openPanel set, the panel is shown only in normal mode, with the
 * plot's id and its quick and process flags. With openPanel cleared, the panel is hidden in any
 * mode.
 */
using pure.behavior;
using pure.database.tree;
using UnityEngine;
using pure.utils.fileTools;
using pure.utils.debug;
using pure.lua;
using pure.utils.memory;
using game.mono.mono;
using System;
using XLua;

namespace game.ai.scenetree
{
    public sealed class ScenePlot_FilmScreen : SceneActBase
    {
        public bool openPanel;
        public string luaFile;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            // An empty luaFile falls back to the mission film mediator; otherwise only the
            // file-name part of the path is used as the Lua lookup key.
            var name = string.IsNullOrEmpty(luaFile) ? "PlotFilmMediator_Mission" : FileTools.GetFileName(luaFile);
            if (!LuaManager.TryGet(name, out LuaTable table))
                throw new Exception($"lua file lost: {name}");
            var mission = table.Cast<IPlotPanel>();
            var plot = input.plot;
            if (!plot) throw new Exception($"no plot found");
            // In quick mode an opening node does nothing, so skipping a scene does not open the
            // panel.
            if (openPanel && input.mode == ProcessMode.Normal)
            {
                mission.show(plot.plotId, plot.canQuick, plot.canProcess);
            }
            else if (!openPanel)
            {
                mission.hide();
            }
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }

}
