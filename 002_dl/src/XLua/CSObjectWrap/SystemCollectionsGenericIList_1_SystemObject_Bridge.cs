/*
 * Lets C# code use a Lua table as an IList<object>: each member looks up the same-named entry on
 * the table held by luaReference. For methods, it calls that entry with the table as the first
 * argument, and the environment's translator converts arguments and results. All work happens
 * under luaEnv.luaEnvLock, and every path through a member leaves the Lua stack at the height it
 * had on entry. When a method entry is not a function, its name is stored in the pooled _errorFunc
 * list, and from then on that member returns a default value without touching Lua. Count and
 * IsReadOnly read plain fields instead of calling functions, and the indexer throws rather than
 * remembering a missing entry.
 */
using System;
using System.Collections.Generic;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Bridge whose identity is a registry reference to one Lua table; luaReference and luaEnv come
    /// from LuaBase, since this class declares neither.
    /// </summary>
    public class SystemCollectionsGenericIList_1_SystemObject_Bridge : LuaBase, System.Collections.Generic.IList<object>
    {
        /// <summary>
        /// Names of members found to be absent or not functions on the Lua table. It stays null
        /// until the first such miss, is then borrowed from ListPool, and is handed back in
        /// DisposeSelf. Both GetEnumerator overloads share the single "GetEnumerator" entry, so a
        /// miss in one also silences the other.
        /// </summary>
        List<string> _errorFunc;
        /// <summary>
        /// Factory with the constructor's arguments that hands the new bridge back typed as
        /// LuaBase.
        /// </summary>
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new SystemCollectionsGenericIList_1_SystemObject_Bridge(reference, luaenv);
        }

        public SystemCollectionsGenericIList_1_SystemObject_Bridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        /// <summary>
        /// Stack trace of a call, with the handler at errFunc = 5: lua_getref puts the table at 6,
        /// the name goes to 7, and pgettable replaces the name with table.IndexOf. pushvalue(-2)
        /// copies the table to 8 and remove(-3) drops the table at 6. That leaves the function at 6
        /// and the table at 7 as its self argument, so pcall with 2 arguments receives self and
        /// item and leaves its one result at 6, which is errFunc + 1.
        /// </summary>
        int System.Collections.Generic.IList<object>.IndexOf(object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                // Fast path for a member already recorded as missing: returns default(int), which
                // is 0, without any Lua work.
                if (_errorFunc != null && _errorFunc.Contains("IndexOf")) {
                    return default(int);
                }

                var L = luaEnv.L;
                // load_error_func pushes the handler and returns its stack index. Every exit
                // resets the top to errFunc - 1, the height before that push, so no values pile up
                // across calls.
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "IndexOf");
                // pgettable reports a failed lookup through its return code; the failure is turned
                // into a C# exception, with errFunc - 1 given as the height to go back to.
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                // Any non-function value, nil included, counts as a miss: the stack is cut back,
                // the name is recorded, and the default is returned instead of an exception.
                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        // The list is borrowed only on the first miss, so a bridge whose table has
                        // every function never takes one from the pool.
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("IndexOf");
                    return default(int);
                }


                // These two moves turn the table and function pair around so the table becomes the
                // self argument that pcall's argument count includes.
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // item is handed to the translator's PushAny, which picks its Lua form.
                translator.PushAny(L, item);

                // Two arguments, self and item, and one result requested, which pcall places at
                // errFunc + 1.
                if(LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                // The result is read by absolute index, which stays correct regardless of what the
                // call pushed above the handler.
                int __gen_ret = LuaAPI.xlua_tointeger(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }

        /// <summary>
        /// Calls the Lua Insert with self, index and item: three arguments and no results. index is
        /// passed unchanged, so with index 2 the Lua function receives the integer 2, the C#
        /// zero-based position as is.
        /// </summary>
        void System.Collections.Generic.IList<object>.Insert(int index, object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("Insert")) {
                    return;
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "Insert");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("Insert");
                    return;
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, index);
                translator.PushAny(L, item);

                if(LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        /// <summary>
        /// Same call pattern with self and index only; no translator is fetched because the only
        /// argument is a plain integer.
        /// </summary>
        void System.Collections.Generic.IList<object>.RemoveAt(int index)
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("RemoveAt")) {
                    return;
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "RemoveAt");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("RemoveAt");
                    return;
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, index);

                if(LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        /// <summary>
        /// The Lua result is converted by translator.GetObject to IEnumerator&lt;object&gt; and
        /// then cast; a recorded miss returns null instead.
        /// </summary>
        System.Collections.Generic.IEnumerator<object> System.Collections.Generic.IEnumerable<object>.GetEnumerator()
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("GetEnumerator")) {
                    return default(System.Collections.Generic.IEnumerator<object>);
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "GetEnumerator");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("GetEnumerator");
                    return default(System.Collections.Generic.IEnumerator<object>);
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);


                if(LuaAPI.lua_pcall(L, 1, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                System.Collections.Generic.IEnumerator<object> __gen_ret = (System.Collections.Generic.IEnumerator<object>)translator.GetObject(L, errFunc + 1, typeof(System.Collections.Generic.IEnumerator<object>));
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }

        /// <summary>
        /// Non-generic overload: it looks up the same GetEnumerator entry and records a miss under
        /// the same name as the generic one, so both overloads stop calling Lua together.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("GetEnumerator")) {
                    return default(System.Collections.IEnumerator);
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "GetEnumerator");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("GetEnumerator");
                    return default(System.Collections.IEnumerator);
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);


                if(LuaAPI.lua_pcall(L, 1, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                System.Collections.IEnumerator __gen_ret = (System.Collections.IEnumerator)translator.GetObject(L, errFunc + 1, typeof(System.Collections.IEnumerator));
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }

        /// <summary>
        /// Calls Add with self and item: two arguments and no result.
        /// </summary>
        void System.Collections.Generic.ICollection<object>.Add(object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("Add")) {
                    return;
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "Add");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("Add");
                    return;
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.PushAny(L, item);

                if(LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        /// <summary>
        /// Only self is passed, so pcall gets one argument and no results are kept.
        /// </summary>
        void System.Collections.Generic.ICollection<object>.Clear()
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("Clear")) {
                    return;
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "Clear");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("Clear");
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
        /// The answer is read with lua_toboolean, which follows Lua truthiness: only nil and false
        /// give false, so a Lua function returning 0 makes Contains report true.
        /// </summary>
        bool System.Collections.Generic.ICollection<object>.Contains(object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("Contains")) {
                    return default(bool);
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "Contains");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("Contains");
                    return default(bool);
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.PushAny(L, item);

                if(LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                bool __gen_ret = LuaAPI.lua_toboolean(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }

        /// <summary>
        /// array goes through translator.Push rather than PushAny, and arrayIndex goes as a plain
        /// integer. Nothing here copies elements back, so any filling of array is up to the Lua
        /// CopyTo acting on the pushed value.
        /// </summary>
        void System.Collections.Generic.ICollection<object>.CopyTo(object[] array, int arrayIndex)
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("CopyTo")) {
                    return;
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "CopyTo");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("CopyTo");
                    return;
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.Push(L, array);
                LuaAPI.xlua_pushinteger(L, arrayIndex);

                if(LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        /// <summary>
        /// Same shape as Contains: self and item go in, and the single result is read with Lua
        /// truthiness.
        /// </summary>
        bool System.Collections.Generic.ICollection<object>.Remove(object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                if (_errorFunc != null && _errorFunc.Contains("Remove")) {
                    return default(bool);
                }

                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "Remove");
                if(LuaAPI.xlua_pgettable(L, -2) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("Remove");
                    return default(bool);
                }


                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.PushAny(L, item);

                if(LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);

                bool __gen_ret = LuaAPI.lua_toboolean(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }

        /// <summary>
        /// Count is read as a field value, not called: no error handler is pushed, and oldTop is
        /// the height handed over if the lookup fails. Misses are not recorded in _errorFunc, so
        /// every read goes to Lua.
        /// </summary>
        int System.Collections.Generic.ICollection<object>.Count
        {
            get
            {
                lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);

                    LuaAPI.xlua_pushasciistring(L, "Count");
                    if (LuaAPI.xlua_pgettable(L, -2) != 0)
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }

                    int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                    // The stack holds the table and the field value above oldTop, so popping 2
                    // restores it.
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }

        /// <summary>
        /// Read the same way as Count; an absent field is nil, which lua_toboolean reads as false.
        /// </summary>
        bool System.Collections.Generic.ICollection<object>.IsReadOnly
        {
            get
            {
                lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);

                    LuaAPI.xlua_pushasciistring(L, "IsReadOnly");
                    if (LuaAPI.xlua_pgettable(L, -2) != 0)
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }

                    bool __gen_ret = LuaAPI.lua_toboolean(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }

        /// <summary>
        /// Unlike the methods above, a missing get_Item or set_Item is not recorded. A message
        /// string is pushed and an exception is raised on every access, so indexing never quietly
        /// returns a default.
        /// </summary>
        object System.Collections.Generic.IList<object>.this[int index]
        {
            get
            {
                lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                    var translator = luaEnv.translator as WrapPusher;
                    LuaAPI.lua_getref(L, luaReference);

                    LuaAPI.xlua_pushasciistring(L, "get_Item");
                    if(LuaAPI.xlua_pgettable(L, -2) != 0)
                        luaEnv.ThrowExceptionFromError(errFunc - 1);

                    if(!LuaAPI.lua_isfunction(L, -1))
                    {
                        // The message is pushed onto the top of the stack before
                        // ThrowExceptionFromError, so it sits where the error value is taken from.
                        LuaAPI.xlua_pushasciistring(L, "no such function get_Item");
                        luaEnv.ThrowExceptionFromError(errFunc - 1);
                    }


                    LuaAPI.lua_pushvalue(L, -2);
                    LuaAPI.lua_remove(L, -3);
                    LuaAPI.xlua_pushinteger(L, index);

                    if(LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                        luaEnv.ThrowExceptionFromError(errFunc - 1);

                    // Converted with typeof(object), so the Lua value's own kind decides the C#
                    // object that comes back.
                    object __gen_ret = translator.GetObject(L, errFunc + 1, typeof(object));
                    LuaAPI.lua_settop(L, errFunc - 1);
                    return __gen_ret;
                }
            }
            // Calls set_Item with self, index and value: three arguments and no result; index is
            // passed unchanged, as in Insert.
            set
            {
                lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                    var translator = luaEnv.translator as WrapPusher;
                    LuaAPI.lua_getref(L, luaReference);

                    LuaAPI.xlua_pushasciistring(L, "set_Item");
                    if(LuaAPI.xlua_pgettable(L, -2) != 0)
                        luaEnv.ThrowExceptionFromError(errFunc - 1);

                    if(!LuaAPI.lua_isfunction(L, -1))
                    {
                        LuaAPI.xlua_pushasciistring(L, "no such function set_Item");
                        luaEnv.ThrowExceptionFromError(errFunc - 1);
                    }


                    LuaAPI.lua_pushvalue(L, -2);
                    LuaAPI.lua_remove(L, -3);
                    LuaAPI.xlua_pushinteger(L, index);
                    translator.PushAny(L, value);

                    if(LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                        luaEnv.ThrowExceptionFromError(errFunc - 1);

                    LuaAPI.lua_settop(L, errFunc - 1);
                }
            }
        }

        /// <summary>
        /// Returns the borrowed miss list to ListPool and clears the field, so this object never
        /// releases the same list twice.
        /// </summary>
        protected override void DisposeSelf() {
            if (null != _errorFunc) {
                pure.utils.memory.ListPool<string>.Release(_errorFunc);
            }
            _errorFunc = null;
        }
    }
}
