/*
 * Lets C# drive a plot panel written as a Lua table by calling the table's show and hide functions
 * with the table as the first argument. Each call holds luaEnv.luaEnvLock, pushes an error
 * handler, looks the function up and resets the stack afterwards. If a name's field is not a
 * function, the name goes into the pooled _errorFunc list, and after that the method returns at
 * once without touching Lua.
 */
using System;
using System.Collections.Generic;
using XLua;
using pure.utils.memory;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    public class gameaiscenetreeIPlotPanelBridge : LuaBase, game.ai.scenetree.IPlotPanel
    {
        List<string> _errorFunc;

        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new gameaiscenetreeIPlotPanelBridge(reference, luaenv);
        }

        public gameaiscenetreeIPlotPanelBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        /// <summary>
        /// After the table it pushes plotId as an integer and the two flags as Lua booleans, then
        /// calls with four arguments and no results.
        /// </summary>
        void game.ai.scenetree.IPlotPanel.show(int plotId, bool canQuick, bool canProcess)
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("show"))
                {
					return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "show");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("show");
                    return;
                }
                
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, plotId);
                LuaAPI.lua_pushboolean(L, canQuick);
                LuaAPI.lua_pushboolean(L, canProcess);
                
                // No results are requested, so nothing is read back; the settop below only has to
                // remove the handler.
                var __gen_error = LuaAPI.lua_pcall(L, 4, 0, errFunc);
                if (__gen_error != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                
            
            }
        }
        
        /// <summary>
        /// Passes only the table. A missing hide function makes this call, and every later one, a
        /// silent no-op.
        /// </summary>
        void game.ai.scenetree.IPlotPanel.hide()
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("hide"))
                {
					return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "hide");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("hide");
                    return;
                }
                
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
                
                var __gen_error = LuaAPI.lua_pcall(L, 1, 0, errFunc);
                if (__gen_error != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                
            
            }
        }
        
/// <summary>
/// Returns the list of missing names to ListPool and clears the field.
/// </summary>
protected override void DisposeSelf()
        {
            if (_errorFunc != null)
            {
                ListPool<string>.Release(_errorFunc);
            }
            _errorFunc = null;
        }
    }
}
