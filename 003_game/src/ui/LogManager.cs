/*
 * Static front end for on-screen logging. Pools are registered by id, and Log, Error and Panel
 * wrap their input in a log unit and pass it to the matching pool; when the id is unknown, a
 * default pool is created under the UI root. Tick advances every registered pool and Clear empties
 * them all. Clear also runs whenever the entity manager's clear callback fires. The ready flag
 * gates all new Log and Panel entries.
 */
namespace game.ui
{
    using System;
    using System.Collections.Generic;
    using game.manager;
    using game.mediator;
    using pure.lua;
    using pure.ticker;
    using UnityEngine;
    using XLua;

    [LuaCallCSharp]
    [LuaNameSpace]
    public static class LogManager
    {
        [BlackList] public static bool ready = true;

        private const string DEFAULT_SKIN = "LogItem_Normal_0";
        private const string ERROR_SKIN = "LogItem_Error_0";

        private static readonly List<LogPool> pools = new List<LogPool>();

        static LogManager()
        {
            // Removing before adding keeps a single subscription of Clear on the callback.
            EntityManager.ClearCallback -= Clear;
            EntityManager.ClearCallback += Clear;
        }

        [BlackList]
        public static void RegisterPool(LogPool pool)
        {
            // Ids must be unique: adding a second pool with an id already present throws instead
            // of adding it.
            for (var i = 0; i < pools.Count; i++)
            {
                if (pools[i].id == pool.id) throw new Exception($"pool {pool.id} already exsit ");
            }

            pools.Add(pool);
        }

        public static void ClearPool() => pools.Clear();

        private static LogPool get_pool(int id)
        {
            for (var i = 0; i < pools.Count; i++)
            {
                if (pools[i].id == id) return pools[i];
            }

            return null;
        }

        [BlackList]
        public static void Tick(double now)
        {
            for (var i = 0; i < pools.Count; i++)
            {
                pools[i].OnTick(now);
            }
        }

        [BlackList]
        public static void Clear()
        {
            for (var i = 0; i < pools.Count; ++i)
            {
                pools[i].Clear();
            }
        }

        [LuaNameSpace]
        public static void SetReady(bool val) => ready = val;

        [LuaNameSpace]
        public static bool GetReady() => ready;

        [LuaNameSpace]
        public static float GetFps() => GameTicker.averageFps;

        [LuaNameSpace]
        public static void Warn(string content, object obj)
        {
            Debug.LogWarning($"Log Warning: {content}, ref = {obj}");
        }

        [LuaNameSpace]
        public static void Error(string content, object obj)
        {
            Log(0, content, ERROR_SKIN, obj);
        }

        [LuaNameSpace]
        public static void Log(int pool, object content, string prefab, object reference)
        {
            // While not ready, the entry is dropped rather than kept for later.
            if (!ready) return;

            var p = get_pool(pool);
            // An unknown id gets a time-spaced pool on the UI root that starts at most one entry
            // per 0.5 seconds and holds up to 30. With no UI root yet, the content goes to
            // debug_print and nothing is queued.
            if (ReferenceEquals(p, null))
            {
                if (!CanvasManager.uiRoot)
                {
                    debug_print(content.ToString(), pool);
                    return;
                }

                p = new LogPool_Time(pool, CanvasManager.uiRoot, 0.5f, 30);
                RegisterPool(p);
            }

            if (string.IsNullOrEmpty(prefab)) prefab = DEFAULT_SKIN;

            var o = new Log_Word
            {
                content = content,
                reference = reference,
                pool = p,
                prefab = prefab
            };

            p.Add(o);
        }

        [LuaNameSpace]
        public static void Panel(int pool, string panel, object reference)
        {
            if (!ready) return;

            var p = get_pool(pool);
            // Panels default to a one-at-a-time pool with zero interval, so the next queued panel
            // may open in the same tick the previous one closes. Without a UI root the request is
            // dropped.
            if (ReferenceEquals(p, null))
            {
                if (!CanvasManager.uiRoot) return;
                p = new LogPool_One(pool, CanvasManager.uiRoot, 0, 30);
                RegisterPool(p);
            }

            var o = new Log_Panel(panel, reference)
            {
                pool = p
            };
            p.Add(o);
        }

        [LuaNameSpace]
        public static void RemovePanel(int pool, string panel, object reference)
        {
            // Unknown ids are ignored, and only units still waiting in the pool's queue can be
            // removed.
            var p = get_pool(pool);
            p?.RemovePanel(panel, reference);
        }

        private static void debug_print(string content, int pool)
        {
        }
    }
}
