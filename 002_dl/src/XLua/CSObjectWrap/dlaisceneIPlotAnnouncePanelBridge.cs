/*
 * Presents a Lua table as an IPlotAnnouncePanel, forwarding getPanel, show and hide to functions
 * of the same names on the table, with the table passed first. Each call holds the environment
 * lock, pushes the error handler and looks up the name, and every exit restores the stack to its
 * entry height. Names that are not functions on the table go into a pooled list, after which that
 * method returns null or does nothing without entering Lua; the list is released on dispose.
 */
using XLua;
using System.Collections.Generic;
using RealStatePtr = System.IntPtr;


namespace XLua.CSObjectWrap
{
    /// <summary>
    /// luaReference, inherited from LuaBase, identifies the table that all three methods dispatch
    /// to.
    /// </summary>
    public class dlaisceneIPlotAnnouncePanelBridge : LuaBase, dl.ai.scene.IPlotAnnouncePanel
    {
        /// <summary>
        /// Names found not to be functions; null until the first miss, rented from ListPool then,
        /// and returned in DisposeSelf.
        /// </summary>
        private List<string> _errorFunc;
        
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new dlaisceneIPlotAnnouncePanelBridge(reference, luaenv);
        }

        public dlaisceneIPlotAnnouncePanelBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        
        /// <summary>
        /// Calls getPanel with only the table and returns its result as a string; an absent
        /// function returns null.
        /// </summary>
        string dl.ai.scene.IPlotAnnouncePanel.getPanel()
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("getPanel"))
                {
                    return null;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "getPanel");
                if (XLua.LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
				{
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
				}
                if(!XLua.LuaDLL.Lua.lua_isfunction(L, -1))
                {
                    XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("getPanel");
                    return null;
                }
                // Copying the table above the function and removing the original leaves handler,
                // function, table, so the table is the first argument.
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 1, 1, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                // lua_tostring reads the result at oldTop + 1, where pcall left it just above the
                // handler.
                string __gen_ret = XLua.LuaDLL.Lua.lua_tostring(L, oldTop + 1);
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// Calls show with the table and str and reads nothing back; it does nothing when show is
        /// absent.
        /// </summary>
        void dl.ai.scene.IPlotAnnouncePanel.show(string str)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("show"))
                {
                    return ;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "show");
                if (XLua.LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
				{
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
				}
                if(!XLua.LuaDLL.Lua.lua_isfunction(L, -1))
                {
                    XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("show");
                    return ;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                // str is pushed as a Lua string after the table, giving the two arguments for the
                // pcall.
                XLua.LuaDLL.Lua.lua_pushstring(L, str);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 2, 0, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
            }
        }
        
        /// <summary>
        /// Calls hide with only the table, so the pcall has one argument and no results.
        /// </summary>
        void dl.ai.scene.IPlotAnnouncePanel.hide()
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("hide"))
                {
                    return ;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "hide");
                if (XLua.LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
				{
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
				}
                if(!XLua.LuaDLL.Lua.lua_isfunction(L, -1))
                {
                    XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("hide");
                    return ;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 1, 0, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
            }
        }
        
        /// <summary>
        /// Releases the absent-name list to ListPool if one was rented, then nulls the field.
        /// </summary>
        protected override void DisposeSelf()
        {
            if(_errorFunc != null)
            {
                pure.utils.memory.ListPool<string>.Release(_errorFunc);
            }
            _errorFunc = null;
        }
        
    }
    
}
