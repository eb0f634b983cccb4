/*
 * Reads rows of Lua tables through LuaManager. A missing table or row gives false or
 * default(TValue) instead of throwing.
 */
using pure.lua;
using XLua;

namespace pure.database
{
    public static class DataManager
    {
        public static bool dataReady;

        public static bool ContainsByTypeId<T>(string table, T id)
        {
            return LuaManager.TryGet(table, out var tb) && tb.ContainsKey(id);
        }

        public static TValue ReadTypeData<T, TValue>(string table, T id, string field)
        {
            if (!LuaManager.TryGet(table, out var tb) || !tb.TryGet(id, out LuaTable row)) return default;
            return row.Get<TValue>(field);
        }
    }
}
