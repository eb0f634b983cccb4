/*
 * Lets a script table act as a skill completion listener. onComplete looks up a function named
 * onComplete on the table and calls it with the table as its only argument, under the environment
 * lock and error handler. If the field is not a function, the name is stored in a pooled list and
 * every later call returns at once. DisposeSelf gives that list back to the pool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    public class gameuiISpaceSkillListenerBridge : LuaBase, game.ui.ISpaceSkillListener
    {
        private List<string> _errorFunc;
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new gameuiISpaceSkillListenerBridge(reference, luaenv);
        }
        public gameuiISpaceSkillListenerBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        void game.ui.ISpaceSkillListener.onComplete()
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null &&  _errorFunc.Contains("onComplete"))
                {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "onComplete");
                if (0 != LuaAPI.xlua_pgettable(L,-2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                // A table without an onComplete function causes no exception; the call is just
                // skipped from then on.
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("onComplete");
                    return;
                }
                // Makes the table the sole argument, which pcall counts as 1, with no result kept.
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                // Restores the stack to the height before the handler was pushed.
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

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
