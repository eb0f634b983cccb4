/*
 * Forwards client events to the Lua table bridge_notify and answers relation queries from
 * relation_bridge. Each class binds its script functions lazily on first use, throws if its table
 * is missing, and disposes and drops the table on a Lua reload so the next call binds again. Most
 * notifications log an error instead of calling when their function is absent. Missing-entity ids
 * are gathered by ReportMissingEntity and sent in one batch by ReportMissing, no more than once
 * per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;
using game.ai.entity;
using game.ai.client;
using pure.lua;

namespace game.lua
{
    public static class BridgeNotify
    {
        private static LuaFunction notify_transform;
        private static LuaFunction notify_terrainlayer;
        private static LuaFunction notify_animator;
        private static LuaFunction notify_task;
        private static LuaFunction notify_operation;
        private static LuaFunction notify_start;
        private static LuaFunction notify_clickentity;
        private static LuaFunction notify_missing;
        private static LuaTable s_bridge;

        /// <summary>
        /// Earliest unscaled time at which ReportMissing may flush again.
        /// </summary>
        private static float s_missing_time;
        /// <summary>
        /// Pending missing-entity ids; the set collapses repeated reports of one id into a single
        /// entry until the next flush.
        /// </summary>
        private static readonly HashSet<long> s_missing_ids = new HashSet<long>();
        static BridgeNotify()
        {
            LuaManager.onPreReload -= on_lua_clean;
            LuaManager.onPreReload += on_lua_clean;
        }

        /// <summary>
        /// Disposes the table before dropping it; the next ensure_manager call fetches the table
        /// again and rebinds every function.
        /// </summary>
        private static void on_lua_clean()
        {
            s_bridge?.Dispose();
            s_bridge = null;
        }


        private static void ensure_manager()
        {
            if (s_bridge)
                return;

            if(!LuaManager.TryGet("bridge_notify", out s_bridge))
                throw new Exception("[bridge_notify.lua] lost");

            LuaManager.GetBridge(s_bridge, "notify_transform", ref notify_transform);
            LuaManager.GetBridge(s_bridge, "notify_animator", ref notify_animator);
            LuaManager.GetBridge(s_bridge, "notify_operation", ref notify_operation);
            LuaManager.GetBridge(s_bridge, "notify_task", ref notify_task);
            LuaManager.GetBridge(s_bridge, "notify_start", ref notify_start);
            LuaManager.GetBridge(s_bridge, "notify_clickentity", ref notify_clickentity);
            LuaManager.GetBridge(s_bridge, "notify_terrainlayer", ref notify_terrainlayer);
            LuaManager.GetBridge(s_bridge, "notify_missing", ref notify_missing);
        }

        /// <summary>
        /// 飘字,操作通知
        /// </summary>
        public static void NotifyOperation(List<OperationVO> list, bool send)
        {
            ensure_manager();
            if (notify_operation != null)
                notify_operation.Action(list, send);
            else
                Debug.LogError("notify_operation is nil");
        }

        /// <summary>
        /// 实体变动通知
        /// </summary>
        public static void NotifyTransform(long id, int source, Vector3 pos, float orient, long frame, int mode = 0)
        {
            // The script receives position, orientation and frame before id, source and mode, an
            // order that differs from this method's parameters.
            ensure_manager();
            if (notify_transform != null)
                notify_transform.Action(pos, orient, frame, id, source, mode);
            else
                Debug.LogError("notify_transform is nil");
        }

        /// <summary>
        /// Writes the frame into the caller's vo before sending it, so the object the caller passed
        /// keeps that frame afterwards.
        /// </summary>
        public static void NotifyAnmiator(long id, int source, Action_Animation vo, long frame)
        {
            ensure_manager();
            vo.frame = frame;
            if (notify_animator != null)
                notify_animator.Action(vo, id, source);
            else
                Debug.LogError("notify_animator is nil");
        }

        /// <summary>
        /// The layer is sent first, then id and source.
        /// </summary>
        public static void NotifyTerrainLayer(long id, int source, int ly)
        {
            ensure_manager();
            if (notify_terrainlayer != null)
                notify_terrainlayer.Action(ly, id, source);
            else
                Debug.LogError("notify_terrainlayer is nil");
        }

        /// <summary>
        /// 操作任务
        /// </summary>
        public static void NotifyTask(int task)
        {
            ensure_manager();
            if (notify_task != null)
                notify_task.Action(task);
            else
                Debug.LogError("notify_task is nil");
        }

        public static void NotifyStart()
        {
            ensure_manager();
            if (notify_start != null)
                notify_start.Action();
            else
                Debug.LogError("notify_start is nil");
        }

        public static void NotifyClickEntity(long[] ids, Vector2 pos)
        {
            ensure_manager();
            if (notify_clickentity == null)
            {
                Debug.LogError("notify_click_entity is nil");
                return;
            }

            notify_clickentity.Action(ids, pos);
        }

        /// <summary>
        /// Sends immediately without batching and, unlike the other notifications, returns silently
        /// when notify_missing is absent.
        /// </summary>
        public static void NotifyMissingEntities(long[] ids)
        {
            ensure_manager();
            if (!notify_missing)
                return;

            notify_missing.Action(ids);
        }

        /// <summary>
        /// Throttled flush: the next allowed time is moved one second ahead before the emptiness
        /// check. For example, a call at 10.2 blocks further sends until 11.2, even when no ids
        /// were pending.
        /// </summary>
        public static void ReportMissing()
        {
            var now = Time.unscaledTime;
            if (now < s_missing_time)
                return;

            s_missing_time = now + 1;

            if (s_missing_ids.Count == 0)
                return;

            // The set is copied and cleared before the script is bound, so these ids are discarded
            // rather than kept if notify_missing is absent.
            var ids = s_missing_ids.ToArray();
            s_missing_ids.Clear();
            ensure_manager();
            if (!notify_missing)
                return;

            notify_missing.Action(ids);
        }

        /// <summary>
        /// Only queues the id; nothing reaches the script until ReportMissing runs.
        /// </summary>
        public static void ReportMissingEntity(long id)
        {
            s_missing_ids.Add(id);
        }
    }

    /// <summary>
    /// Relation queries answered by relation_bridge; each method falls back to 0 or false when its
    /// function is absent.
    /// </summary>
    public static class BridgeRelation
    {
        private static LuaFunction get_pk_mode;
        private static LuaFunction is_team_member;
        private static LuaFunction is_guild_member;
        private static LuaFunction is_red_name;
        private static LuaTable s_bridge;

        static BridgeRelation()
        {
            LuaManager.onPreReload -= on_lua_clean;
            LuaManager.onPreReload += on_lua_clean;
        }

        private static void on_lua_clean()
        {
            s_bridge?.Dispose();
            s_bridge = null;
        }

        private static void ensure_lua()
        {
            if (s_bridge)
                return;

            if (!LuaManager.TryGet("relation_bridge", out s_bridge))
                throw new Exception("relation_bridge.lua lost");

            LuaManager.GetBridge(s_bridge, "getPkMode", ref get_pk_mode);
            LuaManager.GetBridge(s_bridge, "isTeamMember", ref is_team_member);
            LuaManager.GetBridge(s_bridge, "isGuildMember", ref is_guild_member);
            LuaManager.GetBridge(s_bridge, "isRedName", ref is_red_name);
        }

        /// <summary>
        /// Returns the script's PK mode as an int, or 0 when get_pk_mode is null.
        /// </summary>
        public static int GetPkMode()
        {
            ensure_lua();
            return get_pk_mode == null ? 0 : get_pk_mode.Func<int>();
        }

        /// <summary>
        /// The &amp;&amp; short-circuit makes an unbound function read as "not a member" without
        /// calling into Lua.
        /// </summary>
        public static bool IsTeamMember(long id)
        {
            ensure_lua();
            return is_team_member != null && is_team_member.Func<long, bool>(id);
        }

        public static bool IsGuildMember(long id)
        {
            ensure_lua();
            return is_guild_member != null && is_guild_member.Func<long, bool>(id);
        }

        public static bool IsRedName(long id)
        {
            ensure_lua();
            return is_red_name != null && is_red_name.Func<long, bool>(id);
        }
    }
}
