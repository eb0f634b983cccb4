/*
 * Presents a Lua table as an IList of Unity objects. Each list operation looks up a field of the
 * same name on the table. If that field is a function, it is called with the table as its first
 * argument, followed by the C# arguments, and the result is converted back. Every member uses one
 * pattern on the environment's Lua stack: it runs under the environment lock and always leaves the
 * stack at the height it had on entry. Names found not to be functions go into a pooled list, so
 * later calls return 0, false or null without entering Lua; the list returns to the pool on
 * dispose. Count and IsReadOnly read plain fields instead, and the indexer throws rather than
 * skipping when an accessor is absent.
 */
using XLua;
using System.Collections.Generic;
using RealStatePtr = System.IntPtr;


namespace XLua.CSObjectWrap
{
    /// <summary>
    /// luaReference, inherited from LuaBase, identifies the one Lua table that every member of this
    /// instance dispatches to.
    /// </summary>
    public class SystemCollectionsGenericIList_1_UnityEngineObject_Bridge : LuaBase, System.Collections.Generic.IList<UnityEngine.Object>
    {
        /// <summary>
        /// Names of members found not to be functions on the table. It stays null until the first
        /// miss, is then rented from ListPool, and only grows. Both GetEnumerator overloads record
        /// under the same name, so a miss in either also silences the other.
        /// </summary>
        private List<string> _errorFunc;
        
        /// <summary>
        /// Factory with the constructor's arguments that returns the new bridge typed as LuaBase.
        /// </summary>
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new SystemCollectionsGenericIList_1_UnityEngineObject_Bridge(reference, luaenv);
        }

        public SystemCollectionsGenericIList_1_UnityEngineObject_Bridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        
        /// <summary>
        /// Calls the script's IndexOf with the table and the item, and reads its single result as
        /// an integer; a function that is not present gives 0.
        /// </summary>
        int System.Collections.Generic.IList<UnityEngine.Object>.IndexOf(UnityEngine.Object item)
        {
            // The Lua state and its stack are shared by every object on this environment, so the
            // whole push, call and pop sequence holds luaEnvLock.
            lock (luaEnv.luaEnvLock)
            {
                // Names already known to be absent return here before any stack work, so each
                // absent function is looked up in the table only once.
                if(_errorFunc != null && _errorFunc.Contains("IndexOf"))
                {
                    return 0;
                }
                RealStatePtr L = luaEnv.L;
                // Pushes the environment's error handler and returns its slot. pcall later uses
                // that slot as its message handler, and oldTop - 1 is the stack height before this
                // call, the height every exit restores.
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                WrapPusher translator = luaEnv.translator as WrapPusher;
                // Pushes the table and then the name; the protected lookup below replaces the name
                // with the field's value, leaving the table at oldTop + 1 and the value at oldTop
                // + 2.
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "IndexOf");
                // A nonzero status means the lookup itself raised a Lua error, for instance from
                // an __index metamethod, and it is turned into a C# exception.
                if (XLua.LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
				{
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
				}
                // Any value that is not a function, nil included, is treated as absent.
                if(!XLua.LuaDLL.Lua.lua_isfunction(L, -1))
                {
                    // Setting the top to oldTop - 1 discards the handler, the table and the
                    // looked-up value in one step.
                    XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                    if(_errorFunc == null)
                    {
                        // The list is rented only on the first miss, so a bridge whose functions
                        // all exist never takes one from the pool.
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("IndexOf");
                    return 0;
                }
                // Reorders the stack into call form. With oldTop 5 it holds handler 5, table 6,
                // function 7; copying the table to 8 and removing slot 6 leaves handler 5,
                // function 6, table 7, so the table becomes the first argument, as a Lua colon
                // call would pass self.
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                // The item follows the table, at slot 8 in that example.
                translator.Push(L, item);
                
                // The argument count of 2 covers the table plus the item; one result is requested,
                // and errors run through the handler at oldTop.
                if (XLua.LuaDLL.Lua.lua_pcall(L, 2, 1, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                // pcall replaces the function and its arguments with the result, so with oldTop 5
                // the return value sits at slot 6, which is oldTop + 1.
                int __gen_ret = XLua.LuaDLL.Lua.xlua_tointeger(L, oldTop + 1);
                // Pops the result and the handler, returning to the height before load_error_func.
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// Forwards the index and the item, in that order, to the script's Insert; nothing is read
        /// back, and the call does nothing when Insert is absent.
        /// </summary>
        void System.Collections.Generic.IList<UnityEngine.Object>.Insert(int index, UnityEngine.Object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("Insert"))
                {
                    return ;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                WrapPusher translator = luaEnv.translator as WrapPusher;
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "Insert");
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
                    _errorFunc.Add("Insert");
                    return ;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                // The index is pushed unchanged, with no shift between C# and Lua numbering, so
                // the script receives exactly the value the caller passed.
                XLua.LuaDLL.Lua.xlua_pushinteger(L, index);
                translator.Push(L, item);
                
                // Three arguments (table, index, item) and no results requested.
                if (XLua.LuaDLL.Lua.lua_pcall(L, 3, 0, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
            }
        }
        
        /// <summary>
        /// Same dispatch as Insert but with only the index; no translator is fetched because an
        /// integer is pushed directly.
        /// </summary>
        void System.Collections.Generic.IList<UnityEngine.Object>.RemoveAt(int index)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("RemoveAt"))
                {
                    return ;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "RemoveAt");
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
                    _errorFunc.Add("RemoveAt");
                    return ;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                // The table plus this index make the two arguments counted in the pcall below.
                XLua.LuaDLL.Lua.xlua_pushinteger(L, index);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 2, 0, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
            }
        }
        
        /// <summary>
        /// Calls the script's GetEnumerator with only the table and converts the result through the
        /// translator to the generic enumerator type; an absent function returns null.
        /// </summary>
        System.Collections.Generic.IEnumerator<UnityEngine.Object> System.Collections.Generic.IEnumerable<UnityEngine.Object>.GetEnumerator()
        {
            lock (luaEnv.luaEnvLock)
            {
                // Checks the same name that the non-generic overload records, so either overload
                // finding it absent disables both.
                if(_errorFunc != null && _errorFunc.Contains("GetEnumerator"))
                {
                    return null;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                WrapPusher translator = luaEnv.translator as WrapPusher;
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "GetEnumerator");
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
                    _errorFunc.Add("GetEnumerator");
                    return null;
                }
                // No arguments besides the table, hence one argument and one result in the pcall
                // below.
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 1, 1, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                // GetObject converts the Lua value at oldTop + 1 to the requested type, and the
                // cast then gives it the interface type.
                System.Collections.Generic.IEnumerator<UnityEngine.Object> __gen_ret = (System.Collections.Generic.IEnumerator<UnityEngine.Object>)translator.GetObject(L, oldTop + 1, typeof(System.Collections.Generic.IEnumerator<UnityEngine.Object>));
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// Non-generic counterpart of the method above; it differs only in the type its result is
        /// converted to.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("GetEnumerator"))
                {
                    return null;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                WrapPusher translator = luaEnv.translator as WrapPusher;
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "GetEnumerator");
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
                    _errorFunc.Add("GetEnumerator");
                    return null;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 1, 1, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                System.Collections.IEnumerator __gen_ret = (System.Collections.IEnumerator)translator.GetObject(L, oldTop + 1, typeof(System.Collections.IEnumerator));
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// Forwards the item to the script's Add and reads nothing back; when Add is absent the
        /// item is not passed anywhere.
        /// </summary>
        void System.Collections.Generic.ICollection<UnityEngine.Object>.Add(UnityEngine.Object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("Add"))
                {
                    return ;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                WrapPusher translator = luaEnv.translator as WrapPusher;
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "Add");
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
                    _errorFunc.Add("Add");
                    return ;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                translator.Push(L, item);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 2, 0, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
            }
        }
        
        /// <summary>
        /// Calls the script's Clear with the table as its only argument; nothing is read back.
        /// </summary>
        void System.Collections.Generic.ICollection<UnityEngine.Object>.Clear()
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("Clear"))
                {
                    return ;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "Clear");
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
                    _errorFunc.Add("Clear");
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
        /// Returns the script's result read as a Lua boolean, where only nil and false give false;
        /// an absent Contains gives false.
        /// </summary>
        bool System.Collections.Generic.ICollection<UnityEngine.Object>.Contains(UnityEngine.Object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("Contains"))
                {
                    return false;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                WrapPusher translator = luaEnv.translator as WrapPusher;
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "Contains");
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
                    _errorFunc.Add("Contains");
                    return false;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                translator.Push(L, item);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 2, 1, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                // lua_toboolean reads the single result left at oldTop + 1.
                bool __gen_ret = XLua.LuaDLL.Lua.lua_toboolean(L, oldTop + 1);
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// Pushes the array and then arrayIndex after the table and reads nothing back; an absent
        /// CopyTo leaves the array as it was.
        /// </summary>
        void System.Collections.Generic.ICollection<UnityEngine.Object>.CopyTo(UnityEngine.Object[] array, int arrayIndex)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("CopyTo"))
                {
                    return ;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                WrapPusher translator = luaEnv.translator as WrapPusher;
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "CopyTo");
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
                    _errorFunc.Add("CopyTo");
                    return ;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                translator.Push(L, array);
                XLua.LuaDLL.Lua.xlua_pushinteger(L, arrayIndex);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 3, 0, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
            }
        }
        
        /// <summary>
        /// Same pattern as Contains: the script's result is read as a Lua boolean, and an absent
        /// Remove gives false.
        /// </summary>
        bool System.Collections.Generic.ICollection<UnityEngine.Object>.Remove(UnityEngine.Object item)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null && _errorFunc.Contains("Remove"))
                {
                    return false;
                }
                RealStatePtr L = luaEnv.L;
                int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                WrapPusher translator = luaEnv.translator as WrapPusher;
                XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                XLua.LuaDLL.Lua.xlua_pushasciistring(L, "Remove");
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
                    _errorFunc.Add("Remove");
                    return false;
                }
                XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                XLua.LuaDLL.Lua.lua_remove(L, -3);
                translator.Push(L, item);
                
                if (XLua.LuaDLL.Lua.lua_pcall(L, 2, 1, oldTop) != 0)
                    luaEnv.ThrowExceptionFromError(oldTop - 1);

                
                bool __gen_ret = XLua.LuaDLL.Lua.lua_toboolean(L, oldTop + 1);
                XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// Reads a plain field named Count rather than calling a function, so the table must hold
        /// the count as a value; this getter keeps no record of absent names and pushes no error
        /// handler.
        /// </summary>
        int System.Collections.Generic.ICollection<UnityEngine.Object>.Count
        {
            get
            {
                lock (luaEnv.luaEnvLock)
                {
                    RealStatePtr L = luaEnv.L;
                    // Without a handler the base height is just the current top: with oldTop 3 the
                    // table goes to 4 and the key to 5, which the lookup replaces with the field's
                    // value.
                    int oldTop = XLua.LuaDLL.Lua.lua_gettop(L);
                    XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                    XLua.LuaDLL.Lua.xlua_pushasciistring(L, "Count");
                    if (XLua.LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
				    {
                        // The error is raised relative to oldTop rather than oldTop - 1, because
                        // nothing was pushed below the table here.
                        luaEnv.ThrowExceptionFromError(oldTop);
				    }
                    int __gen_ret = XLua.LuaDLL.Lua.xlua_tointeger(L, -1);
                    // Pops the value and the table, returning to oldTop.
                    XLua.LuaDLL.Lua.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        /// <summary>
        /// Same field read as Count; through lua_toboolean a nil or absent IsReadOnly field reads
        /// as false.
        /// </summary>
        bool System.Collections.Generic.ICollection<UnityEngine.Object>.IsReadOnly
        {
            get
            {
                lock (luaEnv.luaEnvLock)
                {
                    RealStatePtr L = luaEnv.L;
                    int oldTop = XLua.LuaDLL.Lua.lua_gettop(L);
                    XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                    XLua.LuaDLL.Lua.xlua_pushasciistring(L, "IsReadOnly");
                    if (XLua.LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
				    {
                        luaEnv.ThrowExceptionFromError(oldTop);
				    }
                    bool __gen_ret = XLua.LuaDLL.Lua.lua_toboolean(L, -1);
                    XLua.LuaDLL.Lua.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        /// <summary>
        /// The getter calls get_Item with the table and the index. Unlike the other members, an
        /// absent accessor is never recorded; it raises an exception on every call.
        /// </summary>
        UnityEngine.Object System.Collections.Generic.IList<UnityEngine.Object>.this[int index]
        {
            get
            {
                lock (luaEnv.luaEnvLock)
                {
                    RealStatePtr L = luaEnv.L;
                    int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                    WrapPusher translator = luaEnv.translator as WrapPusher;
                    XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                    XLua.LuaDLL.Lua.xlua_pushasciistring(L, "get_Item");
                    if (XLua.LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
				    {
                        luaEnv.ThrowExceptionFromError(oldTop - 1);
				    }
                    if(!XLua.LuaDLL.Lua.lua_isfunction(L, -1))
                    {
                        // ThrowExceptionFromError takes the top value as the error text, so the
                        // message is pushed just before it is called.
                        XLua.LuaDLL.Lua.xlua_pushasciistring(L, "no such function get_Item");
                        luaEnv.ThrowExceptionFromError(oldTop - 1);
                    }
                    XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                    XLua.LuaDLL.Lua.lua_remove(L, -3);
                    XLua.LuaDLL.Lua.xlua_pushinteger(L, index);
                    
                    // Two arguments (table and index) and one result requested.
                    if (XLua.LuaDLL.Lua.lua_pcall(L, 2, 1, oldTop) != 0)
                        luaEnv.ThrowExceptionFromError(oldTop - 1);

                    
                    // The result at oldTop + 1 is converted to UnityEngine.Object by the
                    // translator before the stack is restored.
                    UnityEngine.Object __gen_ret = (UnityEngine.Object)translator.GetObject(L, oldTop + 1, typeof(UnityEngine.Object));
                    XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                    return __gen_ret;
                }
            }
            // The setter calls set_Item with the table, the index and the new value, requesting no
            // result; an absent set_Item throws the same way as the getter.
            set
            {
                lock (luaEnv.luaEnvLock)
                {
                    RealStatePtr L = luaEnv.L;
                    int oldTop = XLua.LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                    WrapPusher translator = luaEnv.translator as WrapPusher;
                    XLua.LuaDLL.Lua.lua_getref(L, luaReference);
                    XLua.LuaDLL.Lua.xlua_pushasciistring(L, "set_Item");
                    if (XLua.LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
				    {
                        luaEnv.ThrowExceptionFromError(oldTop - 1);
				    }
                    if(!XLua.LuaDLL.Lua.lua_isfunction(L, -1))
                    {
                        XLua.LuaDLL.Lua.xlua_pushasciistring(L, "no such function set_Item");
                        luaEnv.ThrowExceptionFromError(oldTop - 1);
                    }
                    XLua.LuaDLL.Lua.lua_pushvalue(L, -2);
                    XLua.LuaDLL.Lua.lua_remove(L, -3);
                    XLua.LuaDLL.Lua.xlua_pushinteger(L, index);
                    // value is pushed after the index, matching the table, index, value order of
                    // the three-argument pcall.
                    translator.Push(L, value);
                    
                    if (XLua.LuaDLL.Lua.lua_pcall(L, 3, 0, oldTop) != 0)
                        luaEnv.ThrowExceptionFromError(oldTop - 1);

                    
                    XLua.LuaDLL.Lua.lua_settop(L, oldTop - 1);
                }
            }
        }
        
        /// <summary>
        /// Returns the absent-name list to ListPool if one was rented. It then nulls the field, so
        /// the released list is not used again by this bridge.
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
