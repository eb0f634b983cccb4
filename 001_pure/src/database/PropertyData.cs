using pure.lua;
using XLua;

namespace pure.database
{
    // A row of the Lua data table Data_Property, keyed by property id: its name and, for a value
    // that has a cap, the id of the property holding the maximum.
    public struct PropertyData
    {
        private const string TABLE = "Data_Property";

        public int id;
        public string name;

        public static PropertyData Find(string name)
        {
            var found = default(PropertyData);
            if (LuaManager.TryGet(TABLE, out var tb))
            {
                tb.ForEach<int, LuaTable>((id, row) =>
                {
                    if (row.Get<string>("name") == name) found = new PropertyData { id = id, name = name };
                });
            }
            return found;
        }

        public static int GetMaxProperty(int id)
        {
            return DataManager.ReadTypeData<int, int>(TABLE, id, "max");
        }
    }
}
