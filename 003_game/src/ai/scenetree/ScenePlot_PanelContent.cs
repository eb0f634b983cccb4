/*
 * Holds the data for one dialogue line: text key, voice, timing, styling, speaker and the hero it
 * is meant for. The parent speak panel reads these fields directly, uses heroId to filter and
 * duration plus interval to time the line, and sends the rest to Lua through ToLua.
 */
using pure.behavior;
using pure.database.tree;
using pure.utils.fileTools;
using pure.lua;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class ScenePlot_PanelContent : SceneActBase
    {
        public int langKey;
        public string audio;
        public float duration;
        public float interval;
        public int size;
        public Color color;
        public bool host;
        public int npcId;
        public bool left;
        /// <summary>
        /// -1 shows the line to every hero; any other value limits it to that hero id.
        /// </summary>
        public int heroId;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.RUNING;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        /// <summary>
        /// The speaker is either the host or npcId, never both. left and audio are included only
        /// when set. heroId, duration and interval are not sent.
        /// </summary>
        public XLua.LuaTable ToLua()
        {
            var lua = LuaManager.NewTable();
            lua.Set("langKey", langKey);
            lua.Set("size", size);
            lua.Set("color", color);
            if (host) lua.Set("host", true);
            else lua.Set("npcId", npcId);
            if (left) lua.Set("left", left);
            if (!string.IsNullOrEmpty(audio)) lua.Set("audio", audio);
            return lua;
        }
    }

}
