/*
 * Lets C# step through a Lua table as a non-generic IEnumerator. MoveNext and Reset call
 * same-named functions on the table held by luaReference, with the table as self, and Current
 * reads a plain field. Each member runs under luaEnv.luaEnvLock and restores the Lua stack height
 * before returning. A MoveNext or Reset entry that is not a function is stored in the pooled
 * _errorFunc list, and after that the member returns its default without touching Lua.
 */
using System;
using System.Collections.Generic;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua.CSObjectWrap
{
    public class SystemCollectionsIEnumeratorBridge : LuaBase, System.Collections.IEnumerator
    {
        /// <summary>
        /// Names of members found missing; null until the first miss, borrowed from ListPool and
        /// handed back in DisposeSelf.
        /// </summary>
        List<string> _errorFunc;
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new SystemCollectionsIEnumeratorBridge(reference, luaenv);
        }

        public SystemCollectionsIEnumeratorBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        /// <summary>
        /// The table is moved under the function as self, so the call takes one argument and keeps
        /// one result at errFunc + 1. After a recorded miss this returns false, which makes a
        /// foreach over the bridge end at once.
        /// </summary>
        bool System.Collections.IEnumerator.MoveNext()
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("MoveNext")) {
                    return default(bool);
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "MoveNext");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("MoveNext");
                    return default(bool);
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);


                if(LuaAPI.lua_pcall(L, 1, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                // lua_toboolean treats only nil and false as false, so any other return, 0
                // included, means another element is available.
                bool __gen_ret = LuaAPI.lua_toboolean(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }
        void System.Collections.IEnumerator.Reset()
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("Reset")) {
                    return;
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "Reset");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("Reset");
                    return;
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);


                if(LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        /// <summary>
        /// Current is a field read, not a call: no error handler is pushed, oldTop is the height
        /// handed over on a failed lookup, and misses are never recorded.
        /// </summary>
        object System.Collections.IEnumerator.Current
        {
            get
            {
                lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    var translator = luaEnv.translator as WrapPusher;
                    LuaAPI.lua_getref(L, luaReference);

                    LuaAPI.xlua_pushasciistring(L, "Current");
                    if (LuaAPI.xlua_pgettable(L, -2) != 0)
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }

                    // The value is converted with typeof(object) before the table and value are
                    // popped, so the C# object no longer depends on the stack slot.
                    object __gen_ret = translator.GetObject(L, -1, typeof(object));
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }

        /// <summary>
        /// Returns the borrowed list to ListPool and clears the field so it is not released twice.
        /// </summary>
        protected override void DisposeSelf() {
            if (null != _errorFunc) {
                pure.utils.memory.ListPool<string>.Release(_errorFunc);
            }
            _errorFunc = null;
        }
    }
}
