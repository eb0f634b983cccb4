using System;
using System.Collections.Generic;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua.CSObjectWrap
{
    public class gameluaIEpisodeBridge : LuaBase, game.lua.IEpisode
    {
        List<string> _errorFunc;

        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new gameluaIEpisodeBridge(reference, luaenv);
        }

        public gameluaIEpisodeBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        #region abstract method wrap
        void game.lua.IEpisode.onQuickComplete()
        {
#if THREAD_SAFE || HOTFIX_ENABLE
lock (luaEnv.luaEnvLock)
{
#endif
            if (_errorFunc != null && _errorFunc.Contains("onQuickComplete"))
                return;
            IntPtr L = luaEnv.L;
            int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            LuaAPI.lua_getref(L, luaReference);
            LuaAPI.xlua_pushasciistring(L, "onQuickComplete");
            if (0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(errFunc - 1);
            }
            if (!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.lua_settop(L, errFunc - 1);
                if (_errorFunc == null)
                    _errorFunc = pure.utils.memory.ListPool<string>.Get();
                _errorFunc.Add("onQuickComplete");
                return;                
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                luaEnv.ThrowExceptionFromError(errFunc - 1);
            LuaAPI.lua_settop(L, errFunc - 1);
#if THREAD_SAFE || HOTFIX_ENABLE
}
#endif
        }
        #endregion

        #region get logic

        string game.lua.IEpisode.prefab
        {
            get
            {
#if THREAD_SAFE || HOTFIX_ENABLE
lock (luaEnv.luaEnvLock)
{
#endif
                IntPtr L = luaEnv.L;
                int oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "prefab");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                string __cl_gen_ret = LuaAPI.lua_tostring(L, -1);
                LuaAPI.lua_pop(L, 2);
                return __cl_gen_ret;
#if THREAD_SAFE || HOTFIX_ENABLE
}
#endif
            }
        }


        float game.lua.IEpisode.duration
        {
            get
            {
#if THREAD_SAFE || HOTFIX_ENABLE
lock (luaEnv.luaEnvLock)
{
#endif
                IntPtr L = luaEnv.L;
                int oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "duration");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                float __cl_gen_ret = (float)LuaAPI.lua_tonumber(L, -1);
                LuaAPI.lua_pop(L, 2);
                return __cl_gen_ret;
#if THREAD_SAFE || HOTFIX_ENABLE
}
#endif
            }
        }


        bool game.lua.IEpisode.precast
        {
            get
            {
#if THREAD_SAFE || HOTFIX_ENABLE
lock (luaEnv.luaEnvLock)
{
#endif
                IntPtr L = luaEnv.L;
                int oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "precast");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                bool __cl_gen_ret = LuaAPI.lua_toboolean(L, -1);
                LuaAPI.lua_pop(L, 2);
                return __cl_gen_ret;
#if THREAD_SAFE || HOTFIX_ENABLE
}
#endif
            }
        }

        #endregion


        protected override void DisposeSelf()
        {
            if (_errorFunc != null)
                pure.utils.memory.ListPool<string>.Release(_errorFunc);
            _errorFunc = null;
        }
    }
}
