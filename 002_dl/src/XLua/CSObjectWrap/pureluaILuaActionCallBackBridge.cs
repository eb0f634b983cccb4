/*
 * Forwards a completion callback from C# to a Lua table. onComplete and Dispose each look up the
 * table's function of that name and call it, under luaEnv.luaEnvLock, with the table as the only
 * argument. Neither returns a value, so after the call the stack is cut back to its height from
 * before the error handler was pushed. If a name's field is not a function, the name is stored in
 * the pooled _errorFunc list and that method does nothing from then on.
 */
using System;
using System.Collections.Generic;
using XLua;
using pure.utils.memory;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    public class pureluaILuaActionCallBackBridge : LuaBase, pure.lua.ILuaActionCallBack
    {
        List<string> _errorFunc;

        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new pureluaILuaActionCallBackBridge(reference, luaenv);
        }

        public pureluaILuaActionCallBackBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        /// <summary>
        /// A Lua error inside onComplete reaches the caller as a C# exception from
        /// ThrowExceptionFromError.
        /// </summary>
        void pure.lua.ILuaActionCallBack.onComplete()
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("onComplete"))
                {
					return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "onComplete");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("onComplete");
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
        /// The interface Dispose calls the Lua table's own Dispose function. It is separate from
        /// DisposeSelf below, which only releases the pooled list on the C# side.
        /// </summary>
        void pure.lua.ILuaActionCallBack.Dispose()
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("Dispose"))
                {
					return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "Dispose");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("Dispose");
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
/// Returns the pooled list and clears the field; the Lua Dispose function is not called from here.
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
