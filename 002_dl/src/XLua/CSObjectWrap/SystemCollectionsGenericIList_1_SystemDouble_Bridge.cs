/*
 * Exposes a Lua table as an IList<double> for C# code. Each list method looks up the field with
 * the same name on the referenced table and, if it is a function, calls it with the table as the
 * first argument followed by the C# arguments, then converts the single result back. Every call
 * holds the environment lock, pushes the error handler first and finally sets the stack back to
 * just below that handler. A name whose field is not a function is recorded in a pooled list, and
 * after that the method returns its type's default without entering Lua until DisposeSelf returns
 * the list to the pool. Count and IsReadOnly read plain fields instead of calling functions, and a
 * missing indexer function throws on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using XLua;
using XLua.LuaDLL;
using pure.utils.memory;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Wraps the Lua table held by the registry reference passed to the base class; luaReference
    /// and luaEnv used below come from that base.
    /// </summary>
    public class SystemCollectionsGenericIList_1_SystemDouble_Bridge : LuaBase, 
        System.Collections.Generic.IList<double>, 
        System.Collections.Generic.ICollection<double>, 
        System.Collections.Generic.IEnumerable<double>,
        System.Collections.IEnumerable
    {
        /// <summary>
        /// Names of members found not to be functions. It stays null until the first miss and then
        /// holds a list taken from ListPool. Each name is added at most once, because every method
        /// checks the list before looking the field up. Both GetEnumerator forms share one entry,
        /// so a miss in either disables both.
        /// </summary>
        private List<string> _errorFunc = null;
        
        /// <summary>
        /// Builds a bridge for a table reference and environment, exactly as the constructor does.
        /// </summary>
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new SystemCollectionsGenericIList_1_SystemDouble_Bridge(reference, luaenv);
        }
        
        public SystemCollectionsGenericIList_1_SystemDouble_Bridge(int reference, XLua.LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        
/// <summary>
/// Returns 0, not -1, once IndexOf is known to be missing, whether that was found on this call or
/// an earlier one.
/// </summary>
int System.Collections.Generic.IList<double>.IndexOf(double item)
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("IndexOf")) {return 0;}
    var L = luaEnv.L;
    // load_error_func pushes the handler and returns its index. For example, with 3 slots in use
    // errFunc is 4, the table goes to 5 and the name to 6; after the shuffle below the function is
    // at 5, self at 6 and item at 7, and the result lands at 5.
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "IndexOf");
    
    // The protected lookup replaces the key with table[name], so an error raised by a metamethod
    // becomes a C# exception here.
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        // Drops the handler, the table and the non-function value, so the stack is left as it was
        // before the call.
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("IndexOf");
        return 0;
    }
    // Pushes a copy of the table above the function and then removes the lower copy, leaving the
    // function followed by the table as self, which is the layout a Lua method call uses.
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    LuaAPI.lua_pushnumber(L, item);
    
                
                // Two arguments (self and item) and one result requested; a Lua error is raised as
                // a C# exception through ThrowExceptionFromError.
                if (LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
// lua_pcall replaced the function and its arguments with the one result, so the result sits at
// errFunc + 1.
int __gen_ret = LuaAPI.xlua_tointeger(L, errFunc + 1);
LuaAPI.lua_settop(L, errFunc - 1);
return __gen_ret;}}

void System.Collections.Generic.IList<double>.Insert(int index, double item)
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("Insert")) {return;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "Insert");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("Insert");
        return;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    // The index is passed unchanged, so the Lua function receives the same 0-based value the C#
    // caller used; the item follows as a Lua number.
    LuaAPI.xlua_pushinteger(L, index);
                LuaAPI.lua_pushnumber(L, item);
    
                
                // Three arguments counting self and no results, so nothing needs to be read before
                // the reset.
                if (LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
LuaAPI.lua_settop(L, errFunc - 1);}}

void System.Collections.Generic.IList<double>.RemoveAt(int index)
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("RemoveAt")) {return;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "RemoveAt");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("RemoveAt");
        return;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    LuaAPI.xlua_pushinteger(L, index);
                
                
                // Self plus the index, with no result.
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
LuaAPI.lua_settop(L, errFunc - 1);}}

System.Collections.Generic.IEnumerator<double> System.Collections.Generic.IEnumerable<double>.GetEnumerator()
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("GetEnumerator")) {return null;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    // The translator is used as a WrapPusher to turn the returned Lua value into a C# object.
    WrapPusher __pusher = (luaEnv.translator as WrapPusher);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "GetEnumerator");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("GetEnumerator");
        return null;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    
    
                
                if (LuaAPI.lua_pcall(L, 1, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
// The result is converted before the stack reset because the reset discards the slot it sits in.
System.Collections.Generic.IEnumerator<double> __gen_ret = (System.Collections.Generic.IEnumerator<double>)__pusher.GetObject(L, errFunc + 1, typeof(System.Collections.Generic.IEnumerator<double>));
LuaAPI.lua_settop(L, errFunc - 1);
return __gen_ret;}}

/// <summary>
/// Makes the same Lua call as the generic form, but converts the result to the non-generic
/// IEnumerator.
/// </summary>
System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("GetEnumerator")) {return null;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    WrapPusher __pusher = (luaEnv.translator as WrapPusher);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "GetEnumerator");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("GetEnumerator");
        return null;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    
    
                
                if (LuaAPI.lua_pcall(L, 1, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
System.Collections.IEnumerator __gen_ret = (System.Collections.IEnumerator)__pusher.GetObject(L, errFunc + 1, typeof(System.Collections.IEnumerator));
LuaAPI.lua_settop(L, errFunc - 1);
return __gen_ret;}}

void System.Collections.Generic.ICollection<double>.Add(double item)
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("Add")) {return;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "Add");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("Add");
        return;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    // The item travels as a Lua number; no result is requested.
    LuaAPI.lua_pushnumber(L, item);
    
                
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
LuaAPI.lua_settop(L, errFunc - 1);}}

void System.Collections.Generic.ICollection<double>.Clear()
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("Clear")) {return;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "Clear");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("Clear");
        return;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    
    
                
                // Only self is passed.
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
LuaAPI.lua_settop(L, errFunc - 1);}}

bool System.Collections.Generic.ICollection<double>.Contains(double item)
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("Contains")) {return false;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "Contains");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("Contains");
        return false;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    LuaAPI.lua_pushnumber(L, item);
    
                
                if (LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
// lua_toboolean treats every value except nil and false as true, so a returned index or 0 also
// counts as found.
bool __gen_ret = LuaAPI.lua_toboolean(L, errFunc + 1);
LuaAPI.lua_settop(L, errFunc - 1);
return __gen_ret;}}

void System.Collections.Generic.ICollection<double>.CopyTo(double[] array, int arrayIndex)
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("CopyTo")) {return;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    WrapPusher __pusher = (luaEnv.translator as WrapPusher);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "CopyTo");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("CopyTo");
        return;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    // The array is pushed as a C# object through the translator and arrayIndex as an integer; any
    // filling of the array is left to the Lua function.
    __pusher.Push(L, array);
                LuaAPI.xlua_pushinteger(L, arrayIndex);
                
                if (LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
LuaAPI.lua_settop(L, errFunc - 1);}}

bool System.Collections.Generic.ICollection<double>.Remove(double item)
{lock (luaEnv.luaEnvLock) {if (null != _errorFunc && _errorFunc.Contains("Remove")) {return false;}
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "Remove");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.lua_settop(L, errFunc - 1);
                    if (null == _errorFunc) {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("Remove");
        return false;
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    LuaAPI.lua_pushnumber(L, item);
    
                
                if (LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
// Uses the same truthiness rule as Contains; false is also what callers get when Remove is
// missing.
bool __gen_ret = LuaAPI.lua_toboolean(L, errFunc + 1);
LuaAPI.lua_settop(L, errFunc - 1);
return __gen_ret;}}

int System.Collections.Generic.ICollection<double>.Count
{
// Reads a field named Count instead of calling a function, with no missing-name list and no error
// handler; the saved top is what ThrowExceptionFromError receives if the lookup fails.
get {lock (luaEnv.luaEnvLock) {var L = luaEnv.L;
            int oldTop = LuaAPI.lua_gettop(L);
            LuaAPI.lua_getref(L, luaReference);
            LuaAPI.xlua_pushasciistring(L, "Count");
            int __gen_error = LuaAPI.xlua_pgettable(L, -2);
            if (__gen_error != 0)
                luaEnv.ThrowExceptionFromError(oldTop);
                int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                // Pops the value and the table, which restores the saved top.
                LuaAPI.lua_pop(L, 2);
                return __gen_ret;
        }}
}

bool System.Collections.Generic.ICollection<double>.IsReadOnly
{
// Follows the same field-read pattern as Count.
get {lock (luaEnv.luaEnvLock) {var L = luaEnv.L;
            int oldTop = LuaAPI.lua_gettop(L);
            LuaAPI.lua_getref(L, luaReference);
            LuaAPI.xlua_pushasciistring(L, "IsReadOnly");
            int __gen_error = LuaAPI.xlua_pgettable(L, -2);
            if (__gen_error != 0)
                luaEnv.ThrowExceptionFromError(oldTop);
                // Any value other than nil or false reads as read-only.
                bool __gen_ret = LuaAPI.lua_toboolean(L, -1);
                LuaAPI.lua_pop(L, 2);
                return __gen_ret;
        }}
}

double System.Collections.Generic.IList<double>.this[int index]
{
// Unlike the methods above, a missing get_Item is never recorded, so every read retries the lookup
// and throws again.
get {
lock (luaEnv.luaEnvLock)
{
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "get_Item");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        // Pushes a message on top of the stack for ThrowExceptionFromError to report in place of a
        // Lua error.
        LuaAPI.xlua_pushasciistring(L, "no such function get_Item");
        luaEnv.ThrowExceptionFromError(errFunc - 1);
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    // The index is passed as given, with no bounds check on the C# side.
    LuaAPI.xlua_pushinteger(L, index);
    
    
                
                if (LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
// The single result is read with lua_tonumber from errFunc + 1.
double __gen_ret = LuaAPI.lua_tonumber(L, errFunc + 1);
LuaAPI.lua_settop(L, errFunc - 1);
return __gen_ret;
}
}
// Shares the getter's rule: a missing set_Item throws on every write and is never recorded.
set {
lock (luaEnv.luaEnvLock)
{
    var L = luaEnv.L;
    int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
    LuaAPI.lua_getref(L, luaReference);
    LuaAPI.xlua_pushasciistring(L, "set_Item");
    
    if (LuaAPI.xlua_pgettable(L, -2) != 0)
        luaEnv.ThrowExceptionFromError(errFunc - 1);
        
    if (!LuaAPI.lua_isfunction(L, -1))
    {
        LuaAPI.xlua_pushasciistring(L, "no such function set_Item");
        luaEnv.ThrowExceptionFromError(errFunc - 1);
    }
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
    LuaAPI.xlua_pushinteger(L, index);
                // Arguments are self, then the index, then the new value.
                LuaAPI.lua_pushnumber(L, value);
    
                
                if (LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
            
LuaAPI.lua_settop(L, errFunc - 1);
}
}
}

/// <summary>
/// Returns the pooled name list for reuse and clears the field; if a name missed again afterwards,
/// a new list would be taken from the pool.
/// </summary>
protected override void DisposeSelf()
{
    if (null != _errorFunc) {
        ListPool<string>.Release(_errorFunc);
    }
    _errorFunc = null;
}
}
}
