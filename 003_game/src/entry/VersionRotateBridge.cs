/*
 * Lua-facing entry for version changes. CheckVersion returns true when the given version is
 * already current. Otherwise it parses the version, starts a reloader with the Lua table as JSON
 * arguments and returns false. OnRotateComplete passes a JSON result to the global Lua function
 * version_rotate_cb, logs when that function is missing, then sets app phase 5.
 */
using System;
using pure.assetdb;
using pure.lua;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.json;
using pure.utils.task;
using game.entry.mark;
using XLua;

namespace game.entry
{
    [LuaCallCSharp]
    [LuaNameSpace]
    public static class VersionRotateBridge
    {
        [LuaNameSpace]
        public static bool CheckVersion(long version,LuaTable tb)
        {
            if (GameHotConst.current.version == version) return true;
            var vd = default(VersionData).Parse(version);
            var reload = EntryFactory.GetReloader(in vd,tb.ToJson());
            // Execute only starts a coroutine, so false reaches Lua before the reload has done any
            // work.
            reload.Execute();
            return false;
        }

        internal static void OnRotateComplete(JsonNode jo)
        {
            var lua = jo.ToLua();
            var f = LuaManager.GetFunction(lua_cb);
            if (f != null)
            {
                f.Action(lua);
            }
            else
            {
                GlobalLogger.Log($"{lua_cb} is nil");
            }
            AppMark.SetPhase(5);
        }
        private const string lua_cb = "version_rotate_cb";
        
    }

}
