/*
 * Lua-callable wrappers around LuaMemoryLeakChecker that keep one snapshot in history. Start takes
 * the baseline. Sample and Print diff against it and then roll the baseline forward, so each
 * report covers only changes since the previous call. Stop discards the snapshot. Each member that
 * needs the env does nothing while LuaManager has no env.
 */
using pure.utils.debug;
using UnityEngine;
using XLua;

namespace pure.lua
{
    public static class LuaMemory
    {
        /// <summary>
        /// Null until Start; Sample and Print log an error and return while it is null.
        /// </summary>
        private static LuaMemoryLeakChecker.Data history;

        [LuaNameSpace]
        public static void Start()
        {
            var env = LuaManager.luaState;
            if (env == null) return;
            history = LuaMemoryLeakChecker.StartMemoryLeakCheck(env);
        }

        [LuaNameSpace]
        public static void Stop()
        {
            history = null;
        }

        [LuaNameSpace]
        public static void Sample(string file, int maxStep = 10)
        {
            var env = LuaManager.luaState;
            if (env == null) return;
            if (history == null)
            {
                GlobalLogger.Error("history is null, call start first");
                return;
            }

            // The diff is written to file, and maxStep is passed through as given.
            var now = LuaMemoryLeakChecker.MemoryLeakCheck(env, history);
            LuaMemoryLeakChecker.SaveLeakReport(env, file, now, maxStep);
            // Replaced after reporting, so the next report covers only changes since this one.
            history = now;
        }

        [LuaNameSpace]
        public static void Print()
        {
            var env = LuaManager.luaState;
            if (env == null) return;
            if (history == null)
            {
                GlobalLogger.Error("history is null, call start first");
                return;
            }

            var now = LuaMemoryLeakChecker.MemoryLeakCheck(env, history);
            Debug.Log(LuaMemoryLeakChecker.MakeLeakReport(env, now, 10));
            history = now;
        }

        [LuaNameSpace]
        public static void SetAutoGC(bool val)
        {
            // The checker field is used under its own spelling.
            LuaMemoryLeakChecker.augoGC = val;
        }

        [LuaNameSpace]
        public static void AddIgnore(string val)
        {
            LuaMemoryLeakChecker.ignores.Add(val);
        }

        [LuaNameSpace]
        public static void RemoveIgnore(string val)
        {
            LuaMemoryLeakChecker.ignores.Remove(val);
        }

        [LuaNameSpace]
        public static void SystemGC()
        {
            // Collects the .NET heap, not Lua; LuaManager.GC does a full Lua collection.
            System.GC.Collect();
        }
    }
}
