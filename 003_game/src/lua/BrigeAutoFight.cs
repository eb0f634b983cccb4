/*
 * Reads auto-fight settings from the "auto_fight_bridge" script module and keeps each entity's
 * auto-fight center point on its blackboard. Bindings are made on first use and dropped before a
 * script reload, as in the skill bridge. Each getter has a fallback for when the script function
 * is missing: the range falls back to 8, and the flags fall back to false.
 */
using game.ai.entity;
using pure.lua;
using pure.utils.mathTools;
using System;
using UnityEngine;
using XLua;

namespace game.lua
{
    public static class BrigeAutoFight
    {
        const string K_AUTO_FIGHT_CENTER = "__AUTO_FIGHT_CENTER__";
        /// <summary>
        /// A 64-bit hash of the key string, computed once at type init, used as the blackboard key
        /// for the center point.
        /// </summary>
        public static readonly long AUTO_FIGHT_CENTER = GUID.GetHashCode64(K_AUTO_FIGHT_CENTER);
        static LuaTable s_bridge;
        static LuaFunction auto_fight_range;
        static LuaFunction get_fight_back;
        static LuaFunction set_auto_mode;
        static LuaFunction get_display_effect;
        static LuaFunction get_draw_bullet;
        static LuaFunction get_auto_pickdrop;
        static BrigeAutoFight()
        {
            LuaManager.onPreReload -= on_lua_clean;
            LuaManager.onPreReload += on_lua_clean;
        }

        /// <summary>
        /// Returns false, with v left at default, when no center has ever been stored for this
        /// entity.
        /// </summary>
        public static bool GetAutoCener(this IModelEntity self, out Vector3 v) => self.runtimeController.blackboard.TryGet<Vector3>(AUTO_FIGHT_CENTER, out v);
        /// <summary>
        /// Overwrites any earlier center; the value lives on the entity's runtime blackboard, not
        /// in this class.
        /// </summary>
        public static void SetAutoCenter(this IModelEntity self, in Vector3 v) => self.runtimeController.blackboard.Set<Vector3>(AUTO_FIGHT_CENTER, v);

        private static void on_lua_clean()
        {
            s_bridge?.Dispose();
            s_bridge = null;
        }

        /// <summary>
        /// Throws if the module is missing, so every getter depends on the script being loaded.
        /// </summary>
        static void ensure_lua()
        {
            if (s_bridge) return;
            if (!LuaManager.TryGet("auto_fight_bridge", out s_bridge))
                throw new Exception("auto_fight_bridge.lua lost");

            LuaManager.GetBridge(s_bridge, "getRange", ref auto_fight_range);
            LuaManager.GetBridge(s_bridge, "setAutoMode", ref set_auto_mode);
            LuaManager.GetBridge(s_bridge, "setAutoMode", ref set_auto_mode);
            LuaManager.GetBridge(s_bridge, "getFightBack", ref get_fight_back);
            LuaManager.GetBridge(s_bridge, "getShowBullet", ref get_draw_bullet);
            LuaManager.GetBridge(s_bridge, "getAutoPickDrop", ref get_auto_pickdrop);
        }

        public static float GetRange()
        {
            ensure_lua();
            // A script value below 1 is raised to 1; for example, 0.5 becomes 1, while an unbound
            // function gives 8.
            var val = auto_fight_range != null ? auto_fight_range.Func<float>() : 8f;
            if (val < 1f) val = 1f;
            return val;
        }

        public static void SetAutoMode(int val)
        {
            ensure_lua();
            // A missing setAutoMode makes this a silent no-op.
            if (set_auto_mode != null)
                set_auto_mode.Action(val);
        }

        public static bool GetFightBack()
        {
            ensure_lua();
            // Each flag getter treats a missing script function as false.
            return get_fight_back != null && get_fight_back.Func<bool>();
        }

        public static bool GetDrawBullet()
        {
            ensure_lua();
            return get_draw_bullet != null && get_draw_bullet.Func<bool>();
        }

        public static bool GetAutoPickDrop()
        {
            ensure_lua();
            return get_auto_pickdrop != null && get_auto_pickdrop.Func<bool>();
        }
    }
}
