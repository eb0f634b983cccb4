/*
 * Asks the Lua table "relation_extra" about relations the C# side does not keep. The function is
 * bound on first use and the table dropped before a Lua reload, as BridgeLuaFieldManager does.
 */
namespace dl.lua
{
    using pure.lua;
    using XLua;

    public static class BridgeRelationExtra
    {
        private static LuaFunction get_3v3_same_side;
        private static LuaTable tb;

        static BridgeRelationExtra()
        {
            LuaManager.onPreReload -= clear_lua;
            LuaManager.onPreReload += clear_lua;
        }

        private static void clear_lua()
        {
            if (tb)
            {
                tb.Dispose();
                tb = null;
            }
        }

        private static void ensure_manager()
        {
            if (tb) return;
            if (!LuaManager.TryGet("relation_extra", out tb)) return;
            LuaManager.GetBridge(tb, "get3v3SameSide", ref get_3v3_same_side);
        }

        public static bool Get3v3SameSide(long id)
        {
            ensure_manager();
            return get_3v3_same_side && get_3v3_same_side.Func<long, bool>(id);
        }
    }
}
