/*
 * Routes field events, such as region, safe-zone and boss entry and exit, to functions of the Lua
 * table "field_center". The functions are bound lazily by ensure_manager and kept in static
 * fields. Before a Lua reload, the table is disposed and cleared, so the next call through
 * ensure_manager binds again from the reloaded script.
 */
namespace dl.ai.lua
{
    using pure.lua;
    using XLua;

    public static class BridgeLuaFieldManager
    {
        
        private static LuaFunction enter_region;
        private static LuaFunction  exit_region;
        private static LuaFunction  enter_secure;
        private static LuaFunction  exit_secure;
        private static LuaFunction  enter_boss;
        private static LuaFunction  exit_boss;
        private static LuaFunction guild_siege_collect;
        private static LuaFunction guild_siege_getstatus;
        
        private static LuaTable tb;

        static BridgeLuaFieldManager()
        {
            // Removing the handler before adding it keeps a single handler even if this runs more
            // than once.
            LuaManager.onPreReload -= clear_lua;
            LuaManager.onPreReload += clear_lua;
        }

        /// <summary>
        /// Only the table is dropped; the function fields keep their old references until
        /// ensure_manager rebinds them.
        /// </summary>
        private static void clear_lua()
        {
            if (tb)
            {
                tb.Dispose();
                tb = null;
            }
        }

        /// <summary>
        /// A bound table skips the lookup. If the table cannot be found, the function fields are
        /// left as they were.
        /// </summary>
        private static void ensure_manager()
        {
            if (tb)
            {
                return;
            }

            if (!LuaManager.TryGet("field_center", out tb))
            {
                return;
            }

            LuaManager.GetBridge(tb, "enterRegion", ref enter_region);
            LuaManager.GetBridge(tb, "exitRegion", ref exit_region);
            LuaManager.GetBridge(tb, "enterSecure", ref enter_secure);
            LuaManager.GetBridge(tb, "exitSecure", ref exit_secure);
            LuaManager.GetBridge(tb, "enterBoss", ref enter_boss);
            LuaManager.GetBridge(tb, "exitBoss", ref exit_boss);
            LuaManager.GetBridge(tb, "guildSiegeCollect", ref guild_siege_collect);
            LuaManager.GetBridge(tb, "getGuildSiegeStatus", ref guild_siege_getstatus);
        }

        public static void PlayerEnterRegion(long id)
        {
            ensure_manager();
            enter_region.Action(id);
        }

        public static void PlayerExitRegion(long id)
        {
            ensure_manager();
            exit_region.Action(id);
        }

        public static void EnterSecure()
        {
            ensure_manager();
            enter_secure.Action();
        }

        public static void ExitSecure()
        {
            ensure_manager();
            exit_secure.Action();
        }

        public static void EnterBoss(long bossId)
        {
            ensure_manager();
            enter_boss.Action(bossId);
        }

        public static void ExitBoss(long bossId)
        {
            ensure_manager();
            exit_boss.Action(bossId);
        }

        /// <summary>
        /// Returns 2 if the function could not be bound.
        /// </summary>
        public static int GuildSiegeCollectFinish(long id, float time)
        {
            ensure_manager();
            if (guild_siege_collect != null)
            {
                return guild_siege_collect.Func<long, float, int>(id, time);
            }
            return 2;
        }
        
        /// <summary>
        /// Binds through ensure_manager, then calls the function directly.
        /// </summary>
        public static int GetGuildSigeStatus()
        {
            ensure_manager();
            return guild_siege_getstatus.Func<int>();
        }

        
    }
}
