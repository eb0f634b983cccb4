/*
 * Runs a state-machine action written as a Lua table. onEnter, onUpdate, onExit and Dispose each
 * call the table's function of the same name with the table as self, followed by the method's
 * arguments. onEnter and onUpdate convert the Lua result to an int and return 0 when the function
 * is missing. Object arguments are pushed through the environment's translator cast to WrapPusher,
 * while the double is pushed directly. Every call holds luaEnv.luaEnvLock and cuts the stack back
 * to its starting height, and names found not to be functions are kept in the pooled _errorFunc
 * list so later calls skip Lua.
 */
using System;
using System.Collections.Generic;
using XLua;
using pure.utils.memory;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    public class purestateMachineILuaActionBridge : LuaBase, pure.stateMachine.ILuaAction
    {
        List<string> _errorFunc;

        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new purestateMachineILuaActionBridge(reference, luaenv);
        }

        public purestateMachineILuaActionBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        /// <summary>
        /// Calls onEnter(self, ctx, data) and returns the result as an int. The result is 0 both
        /// for a missing function and when the Lua function itself returns 0, so callers cannot
        /// tell these cases apart.
        /// </summary>
        int pure.stateMachine.ILuaAction.onEnter(object ctx, object data)
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("onEnter"))
                {
					return 0;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                // Fetched before the lookup because ctx and data may be objects of any type and
                // are pushed with PushAny.
                var translator = luaEnv.translator;
                var __gen_translator = translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "onEnter");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("onEnter");
                    return 0;
                }
                
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
                // ctx and data go after the table, so before the call the stack holds handler,
                // function, table, ctx, data.
                __gen_translator.PushAny(L, ctx);
                __gen_translator.PushAny(L, data);
                
                // Three arguments (self, ctx, data) and one result, which replaces the function at
                // errFunc + 1.
                var __gen_error = LuaAPI.lua_pcall(L, 3, 1, errFunc);
                if (__gen_error != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                
                int __gen_ret = LuaAPI.xlua_tointeger(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                
                return __gen_ret;
            
            }
        }
        
        /// <summary>
        /// Same shape as onEnter, except that the second argument is the double now.
        /// </summary>
        int pure.stateMachine.ILuaAction.onUpdate(object ctx, double now)
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("onUpdate"))
                {
					return 0;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator;
                var __gen_translator = translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "onUpdate");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("onUpdate");
                    return 0;
                }
                
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
                __gen_translator.PushAny(L, ctx);
                
                // A double needs no translator and is pushed directly as a Lua number.
                LuaAPI.lua_pushnumber(L, now);
                
                var __gen_error = LuaAPI.lua_pcall(L, 3, 1, errFunc);
                if (__gen_error != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                
                int __gen_ret = LuaAPI.xlua_tointeger(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                
                return __gen_ret;
            
            }
        }
        
        /// <summary>
        /// Passes the table and ctx and requests no result, so nothing is read back before the
        /// stack is reset.
        /// </summary>
        void pure.stateMachine.ILuaAction.onExit(object ctx)
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("onExit"))
                {
					return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator;
                var __gen_translator = translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "onExit");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("onExit");
                    return;
                }
                
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
                __gen_translator.PushAny(L, ctx);
                
                var __gen_error = LuaAPI.lua_pcall(L, 2, 0, errFunc);
                if (__gen_error != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                
            
            }
        }
        
        /// <summary>
        /// Only the table is passed, so no translator is needed here. As with the other methods, a
        /// missing Dispose function is recorded and skipped on later calls.
        /// </summary>
        void pure.stateMachine.ILuaAction.Dispose()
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
/// Releases only the pooled list of missing names; it does not call the Lua Dispose function.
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
