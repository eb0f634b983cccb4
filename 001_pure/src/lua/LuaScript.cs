/*
 * Serializable pair of a Lua file and a function name, resolved lazily through LuaManager and
 * cached on the first successful TryGet.
 */
using pure.assetdb;
using pure.refactor;
using pure.utils.debug;
using pure.utils.fileTools;
using XLua;

namespace pure.lua
{
    [System.Serializable]
    public class LuaScript
    {
        [Asset("lua")] public string lua = string.Empty;
        public string funcName = string.Empty;


        private LuaTable _table;
        private LuaFunction _call;
        /// <summary>
        /// The first call requires the module by file name and looks up the function. Once _table
        /// is cached the lookup is skipped, so if the function was missing, later calls return
        /// false without logging again.
        /// </summary>
        public bool TryGet(out LuaTable tb, out LuaFunction call)
        {
            tb = null;
            call = null;
            if(_table == null)
            {
                if(!LuaManager.TryGet(FileTools.GetFileName(lua), out _table))
                {
                    GlobalLogger.Error(string.Format("{0} lost", lua));
                    return false;
                }                
                if(!_table.TryGet(funcName, out _call))
                {
                    GlobalLogger.Error(string.Format("{0}.{1} lost", lua, funcName));
                    return false;
                }
            }
            tb = _table;
            call = _call;
            return tb != null && _call != null;
        }
    }

}
