/*
 * to_lua turns a JSON tree into Lua values recursively. ToJson collects a table's pairs, picks
 * array or object form, and converts each value with to_json, recursing into nested tables.
 */
using System.Collections.Generic;
using System.Globalization;
using pure.lua;
using XLua;

namespace pure.utils.json
{
    /// <summary>
    /// Converts between JSON nodes and Lua tables. Arrays become tables keyed 1..n, and a table
    /// whose keys are exactly 1..n (or that is empty) becomes an array.
    /// </summary>
    public static class JsonLua
    {
        public static LuaTable ToLua(this JsonNode node)
        {
            return ToLua(node, null);
        }

        public static LuaTable ToLua(this JsonNode node, LuaEnv env)
        {
            // A null env falls back to LuaManager.luaState. A root that is not an object or array
            // gives null from the as cast.
            return to_lua(node, env ?? LuaManager.luaState) as LuaTable;
        }

        private static object to_lua(JsonNode node, LuaEnv env)
        {
            switch (node.tag)
            {
                case JsonValueType.Object:
                {
                    var t = env.NewTable();
                    foreach (var pair in node) t.Set(pair.Key, to_lua(pair.Value, env));
                    return t;
                }
                case JsonValueType.Array:
                {
                    var t = env.NewTable();
                    for (int i = 0; i < node.Count; i++) t.Set(i + 1, to_lua(node[i], env));
                    return t;
                }
                case JsonValueType.Number:
                    long l;
                    // Integers that fit a long stay integral; the rest parse as double with the
                    // invariant culture: "3" gives 3, while "3.5" and "1e3" give 3.5 and 1000.
                    if (long.TryParse(node.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                    return double.Parse(node.value, CultureInfo.InvariantCulture);
                case JsonValueType.Boolean:
                    return node.boolVal;
                case JsonValueType.String:
                    return node.value;
                default:
                    return null;
            }
        }

        public static JsonNode ToJson(this LuaTable table)
        {
            var keys = new List<object>();
            var values = new List<object>();
            table.ForEach<object, object>((k, v) =>
            {
                keys.Add(k);
                values.Add(v);
            });
            bool array = true;
            // Lua keys are distinct, so n keys held as long and each in 1..n are exactly 1..n. An
            // empty table passes and becomes an empty array.
            for (int i = 0; i < keys.Count && array; i++) array = keys[i] is long n && n >= 1 && n <= keys.Count;
            if (array)
            {
                var a = new JsonArray();
                var items = new JsonNode[keys.Count];
                // Pairs can arrive in any order, so each value goes into slot key - 1 before the
                // array is filled.
                for (int i = 0; i < keys.Count; i++) items[(long)keys[i] - 1] = to_json(values[i]);
                for (int i = 0; i < items.Length; i++) a.Add(items[i]);
                return a;
            }
            var o = new JsonObject();
            // Keys become strings with the invariant culture, so a numeric key 2 becomes "2".
            for (int i = 0; i < keys.Count; i++) o[System.Convert.ToString(keys[i], CultureInfo.InvariantCulture)] = to_json(values[i]);
            return o;
        }

        private static JsonNode to_json(object v)
        {
            if (v is LuaTable t) return t.ToJson();
            if (v is string s) return s;
            if (v is bool b) return b;
            if (v is long l) return l;
            // "R" keeps enough digits for the double to parse back to the same value.
            if (v is double d) return new JsonNumber(d.ToString("R", CultureInfo.InvariantCulture));
            // Any other value, null included, becomes JSON null.
            return JsonNull.CreateOrGet();
        }
    }
}
