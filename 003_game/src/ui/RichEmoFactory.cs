/*
 * Maps rich-text emoticon keys to icon asset names. The map is filled from C# or from Lua tables
 * that carry key and icon fields.
 */
using System.Collections.Generic;
using pure.lua;
using XLua;

namespace game.ui
{
    [LuaCallCSharp]
    [LuaNameSpace]
    public static class RichEmoFactory
    {
        private static Dictionary<string, string> key_assets = new Dictionary<string, string>();

        [BlackList]
        public static void Register(string k, string v)
        {
            // The first value registered for a key is kept, and later duplicates are ignored.
            if (!key_assets.ContainsKey(k))
            {
                key_assets.Add(k, v);
            }
        }

        [LuaNameSpace]
        public static void ParseLua(LuaTable[] tables)
        {
            for (int i = 0; i < tables.Length; ++i)
            {
                var table = tables[i];
                table.Get("key", out string key);
                table.Get("icon", out string icon);
                Register(key, icon);
            }
        }
    }
}
