/*
 * Presents a script table as the plot speak panel and plot panel interfaces. Each interface method
 * looks up a function of the same name on the table and calls it with the table as first argument.
 * Every call holds the environment lock, installs the environment's error handler and puts the
 * stack back to the height it found. A name whose lookup gives anything other than a function is
 * recorded once in a pooled list, and later calls to that name return the default at once without
 * entering the script. DisposeSelf hands the list back to the pool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    public class gameaiscenetreeIPlotSpeakPanelBridge : LuaBase, game.ai.scenetree.IPlotSpeakPanel, game.ai.scenetree.IPlotPanel
    {
        /// <summary>
        /// Names of interface methods found not to be script functions. It stays null until the
        /// first miss, then holds a list taken from ListPool that this instance owns until
        /// DisposeSelf. Entries are never removed, so a function added to the table later is still
        /// skipped.
        /// </summary>
        private List<string> _errorFunc;
        /// <summary>
        /// Static factory that returns a new bridge bound to the script table held under the given
        /// registry reference.
        /// </summary>
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new gameaiscenetreeIPlotSpeakPanelBridge(reference, luaenv);
        }
        public gameaiscenetreeIPlotSpeakPanelBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        void game.ai.scenetree.IPlotSpeakPanel.talk(LuaTable tb)
        {
            lock (luaEnv.luaEnvLock)
            {
                // A name already recorded as missing returns here, before any stack work is done.
                if(_errorFunc != null &&  _errorFunc.Contains("talk"))
                {
                    return;
                }
                var L = luaEnv.L;
                // Pushes the error handler and returns its absolute stack index, so errFunc - 1 is
                // the caller's top. Example: with 3 values already on the stack, errFunc is 4, the
                // table lands at 5 and the looked-up field at 6.
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator_arg_1 = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "talk");
                // Protected lookup on the table at -2, so an error raised while indexing becomes a
                // C# exception instead of unwinding past this frame. The stack is restored to
                // errFunc - 1 first.
                if (0 != LuaAPI.xlua_pgettable(L,-2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                // A nil or any other non-function value counts as missing. The stack is reset, the
                // name is cached and the call ends silently with no script run.
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("talk");
                    return;
                }
                // Reorders the stack from [handler, table, func] to [handler, func, table], so the
                // table becomes the first argument, as a colon-style method call expects.
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // Pushes the table argument through the translator; together with the self table
                // this makes the 2 arguments that pcall counts.
                translator_arg_1.Push(L, tb);
                // A script error passes through the handler at errFunc and then surfaces as a C#
                // exception.
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                // Drops everything this call pushed, leaving the caller's stack as it was found.
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        string game.ai.scenetree.IPlotSpeakPanel.getPanel()
        {
lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null &&  _errorFunc.Contains("getPanel"))
                {
                    return default(string);
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "getPanel");
                if (0 != LuaAPI.xlua_pgettable(L,-2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("getPanel");
                    return default(string);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                // The single result sits just above the handler, at errFunc + 1 (slot 5 in the
                // example above). It is read before settop discards it. Under the Lua C API only
                // strings and numbers have a string form.
                string __gen_ret = LuaAPI.lua_tostring(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }

        void game.ai.scenetree.IPlotPanel.show(int plotId, bool canQuick, bool canProcess)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null &&  _errorFunc.Contains("show"))
                {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "show");
                if (0 != LuaAPI.xlua_pgettable(L,-2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("show");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, plotId);
                LuaAPI.lua_pushboolean(L, canQuick);
                LuaAPI.lua_pushboolean(L, canProcess);
                // Four arguments: the table, plotId and the two flags, in the order the script
                // function receives them.
                if (LuaAPI.lua_pcall(L, 4, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        void game.ai.scenetree.IPlotPanel.hide()
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null &&  _errorFunc.Contains("hide"))
                {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "hide");
                if (0 != LuaAPI.xlua_pgettable(L,-2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("hide");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // Only the table is passed and no result is kept.
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        /// <summary>
        /// Returns the missing-name list to the pool and then clears the field, so this instance
        /// never touches the pooled list again. A later miss would fetch a fresh list.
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
