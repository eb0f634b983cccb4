// Replacement for the xLua runtime: Lua table growth check by walking everything reachable from _G and the registry
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public static class LuaMemoryLeakChecker
    {
        // Breadth first, so each table gets its shortest path; answers a flat list of (id, size, depth, path).
        private const string WALK = @"
local ignores = ...
local seen, out, queue, head = {}, {}, {}, 1
local function add(v, path, d)
    if type(v) == 'table' and not seen[v] and not ignores[path] then
        seen[v] = true
        queue[#queue + 1] = {v, path, d}
    end
end
add(_G, '_G', 0)
add(debug.getregistry(), 'registry', 0)
while head <= #queue do
    local t, path, d = table.unpack(queue[head])
    head = head + 1
    local n = 0
    for k, v in next, t do
        n = n + 1
        local tk = type(k)
        add(v, path .. '.' .. ((tk == 'string' or tk == 'number') and tostring(k) or '[' .. tk .. ']'), d + 1)
    end
    add(debug.getmetatable(t), path .. '.__metatable', d + 1)
    out[#out + 1] = string.format('%p', t)
    out[#out + 1] = n
    out[#out + 1] = d
    out[#out + 1] = path
end
return out
";

        public class Data
        {
            internal long memory;
            internal readonly Dictionary<string, (long size, long depth, string path)> tables = new Dictionary<string, (long, long, string)>();
            internal readonly List<(string path, long depth, long before, long now)> grown = new List<(string, long, long, long)>();
        }

        public static bool augoGC;
        public static readonly HashSet<string> ignores = new HashSet<string>();

        private static Data snapshot(LuaEnv env)
        {
            if (augoGC) env.FullGc();
            var data = new Data { memory = LuaAPI.lua_gc(env.L, 3, 0) };
            using (var skip = env.NewTable())
            {
                foreach (var i in ignores) skip.Set(i, true);
                var list = env.DoString<LuaFunction>("return function(...) " + WALK + " end").Func<LuaTable, object[]>(skip);
                for (int i = 0; i + 3 < list.Length; i += 4)
                    data.tables[(string) list[i]] = ((long) list[i + 1], (long) list[i + 2], (string) list[i + 3]);
            }
            return data;
        }

        public static Data StartMemoryLeakCheck(LuaEnv env)
        {
            return snapshot(env);
        }

        // Tables that are new or larger than in the last snapshot.
        public static Data MemoryLeakCheck(LuaEnv env, Data last)
        {
            var now = snapshot(env);
            foreach (var p in now.tables)
            {
                var before = last.tables.TryGetValue(p.Key, out var b) ? b.size : 0;
                if (p.Value.size > before) now.grown.Add((p.Value.path, p.Value.depth, before, p.Value.size));
            }
            return now;
        }

        public static string MakeLeakReport(LuaEnv env, Data data, int maxLevel)
        {
            var sb = new StringBuilder();
            sb.AppendLine("lua memory: " + data.memory + " KB, tables: " + data.tables.Count);
            foreach (var g in data.grown.Where(g => g.depth <= maxLevel).OrderByDescending(g => g.now - g.before))
                sb.AppendLine(g.path + ": " + g.before + " -> " + g.now);
            return sb.ToString();
        }

        public static void SaveLeakReport(LuaEnv env, string file, Data data, int maxLevel)
        {
            File.WriteAllText(file, MakeLeakReport(env, data, maxLevel));
        }
    }
}
