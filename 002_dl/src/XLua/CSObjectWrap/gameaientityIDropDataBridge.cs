/*
 * Exposes a Lua table to C# as a drop entry and answers every query by reading the table held by
 * luaReference in the shared Lua state. The three query methods look up a function of the same
 * name on the table and call it with the table as its first argument, so the Lua side is written
 * for colon-call syntax; each reads the single result as a Lua boolean. The property getters read
 * a plain field of that name and convert it without calling anything. All stack work runs under
 * luaEnv.luaEnvLock and leaves the stack at the height it found. A query name whose field is not a
 * function is remembered in _errorFunc, and later calls then return false at once.
 */
using System;
using System.Collections.Generic;
using XLua;
using pure.utils.memory;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Instances are created through __Create with a registry reference to the Lua table and the
    /// environment that owns it; every member below pushes that table with lua_getref(L,
    /// luaReference).
    /// </summary>
    public class gameaientityIDropDataBridge : LuaBase, game.ai.entity.IDropData
    {
        /// <summary>
        /// Names of interface methods whose Lua field was found not to be a function. The list is
        /// taken lazily from ListPool, checked before each method call and handed back to the pool
        /// in DisposeSelf. Once a name is stored, this instance never looks it up again, even if
        /// the Lua table later gains that function.
        /// </summary>
        List<string> _errorFunc;

        /// <summary>
        /// Returns a new bridge typed as LuaBase, taking the same reference and environment as the
        /// constructor.
        /// </summary>
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new gameaientityIDropDataBridge(reference, luaenv);
        }

        public gameaientityIDropDataBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        /// <summary>
        /// Calls the table's overdue function with only the table as argument and reads the result
        /// as a Lua boolean, so nil and false both give false; a missing function also gives false.
        /// </summary>
        bool game.ai.entity.IDropData.overdue()
        {
            // The Lua state and its stack are shared by every bridge of this environment, so the
            // whole push, call and pop sequence must hold this lock.
            lock (luaEnv.luaEnvLock)
            {
				// A name already known not to be a function is answered with false without any
				// stack work.
				if (_errorFunc != null && _errorFunc.Contains("overdue"))
                {
					return false;
                }
                var L = luaEnv.L;
                // Pushes the error handler and returns its stack index, and everything below is
                // placed relative to it. Example: with the stack top at 5, errFunc is 6, the table
                // goes to 7 and the key to 8.
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "overdue");
                
                // A protected lookup of table[key] that replaces the key with the value, so the
                // value sits at 8 in the example. A Lua error during the lookup, for instance from
                // a metamethod, becomes a C# exception; the call passes errFunc - 1, the stack top
                // from before this call.
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                // A nil or any other non-function value is treated as an unimplemented method, not
                // as an error.
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    // Drops the handler, the table and the value together, returning the stack to
                    // its height before the call.
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("overdue");
                    return false;
                }
                
    // Turns [handler, table, function] into [handler, function, table] by copying the table to the
    // top and removing the original, so the table becomes the self argument. In the example the
    // function moves to 7 and the table to 8.
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
                
                // One argument (the table) and one result; errors go to the handler at errFunc and
                // are then rethrown as a C# exception.
                var __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                
                // The single result replaces the function at errFunc + 1, which is 7 in the
                // example.
                bool __gen_ret = LuaAPI.lua_toboolean(L, errFunc + 1);
                // Pops the result and the handler so the caller sees its stack unchanged, with the
                // top at 5 again.
                LuaAPI.lua_settop(L, errFunc - 1);
                
                return __gen_ret;
            
            }
        }
        
        /// <summary>
        /// Same sequence as overdue, except that after the table it pushes entity as a 64-bit
        /// integer and auto as an integer.
        /// </summary>
        bool game.ai.entity.IDropData.canPick(long entity, int auto)
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("canPick"))
                {
					return false;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "canPick");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("canPick");
                    return false;
                }
                
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
                
                LuaAPI.lua_pushint64(L, entity);
                LuaAPI.xlua_pushinteger(L, auto);
                
                // Three arguments: the table as self, then entity and auto. With the top at 5
                // before the call they sit at 8, 9 and 10, and the boolean result lands at 7.
                var __gen_error = LuaAPI.lua_pcall(L, 3, 1, errFunc);
                if (__gen_error != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                
                bool __gen_ret = LuaAPI.lua_toboolean(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                
                return __gen_ret;
            
            }
        }
        
        /// <summary>
        /// Same shape as overdue: no arguments beyond the table, a boolean result, and false when
        /// the function is missing or was already found missing.
        /// </summary>
        bool game.ai.entity.IDropData.isPicked()
        {
            lock (luaEnv.luaEnvLock)
            {
				if (_errorFunc != null && _errorFunc.Contains("isPicked"))
                {
					return false;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
				LuaAPI.xlua_pushasciistring(L, "isPicked");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                if (!LuaAPI.lua_isfunction(L, -1)) 
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) 
                    {
                        _errorFunc = ListPool<string>.Get();
                    }
                    _errorFunc.Add("isPicked");
                    return false;
                }
                
    LuaAPI.lua_pushvalue(L, -2);
    LuaAPI.lua_remove(L, -3);
                
                var __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                
                bool __gen_ret = LuaAPI.lua_toboolean(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                
                return __gen_ret;
            
            }
        }
        
        /// <summary>
        /// The property getters read a field directly. They push no error handler, do no function
        /// check and never use _errorFunc, so a missing field is converted from nil on every read.
        /// </summary>
        long game.ai.entity.IDropData.id {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                // Saved so that a lookup error can be thrown with the stack reset point from
                // before this getter.
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "id");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                // The value sits at the top of the stack, just above the table.
                long __gen_ret = LuaAPI.lua_toint64(L, -1);
                // Pops the value and the table, which restores the stack to oldTop.
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        long game.ai.entity.IDropData.dropper {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "dropper");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                long __gen_ret = LuaAPI.lua_toint64(L, -1);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        /// <summary>
        /// Read with lua_tostring; text and prefab below follow the same pattern with their own
        /// keys.
        /// </summary>
        string game.ai.entity.IDropData.color {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "color");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                string __gen_ret = LuaAPI.lua_tostring(L, -1);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        string game.ai.entity.IDropData.text {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "text");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                string __gen_ret = LuaAPI.lua_tostring(L, -1);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        string game.ai.entity.IDropData.prefab {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "prefab");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                string __gen_ret = LuaAPI.lua_tostring(L, -1);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        /// <summary>
        /// Vector3 fields are read through the environment's translator cast to WrapPusher, whose
        /// Get fills __gen_ret from the value at the top of the stack; dst below works the same
        /// way.
        /// </summary>
        UnityEngine.Vector3 game.ai.entity.IDropData.src {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                var translator = luaEnv.translator;
                var __gen_translator = translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "src");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                UnityEngine.Vector3 __gen_ret;
                __gen_translator.Get(L, -1, out __gen_ret);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        UnityEngine.Vector3 game.ai.entity.IDropData.dst {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                var translator = luaEnv.translator;
                var __gen_translator = translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "dst");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                UnityEngine.Vector3 __gen_ret;
                __gen_translator.Get(L, -1, out __gen_ret);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        /// <summary>
        /// Returned as the full Lua number, with no narrowing.
        /// </summary>
        double game.ai.entity.IDropData.begtime {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "begtime");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                double __gen_ret = LuaAPI.lua_tonumber(L, -1);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        float game.ai.entity.IDropData.duetime {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "duetime");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                // The Lua number is narrowed to float, so a value with more precision than a float
                // holds is rounded.
                float __gen_ret = (float)LuaAPI.lua_tonumber(L, -1);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        int game.ai.entity.IDropData.dropType {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "dropType");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                // Read with xlua_tointeger into a C# int; variant below is read the same way.
                int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        int game.ai.entity.IDropData.variant {
            get {
        lock (luaEnv.luaEnvLock)
        {
                var L = luaEnv.L;
                var oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "variant");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                    luaEnv.ThrowExceptionFromError(oldTop);
                
                int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                LuaAPI.lua_pop(L, 2);
                
                return __gen_ret;
        }
            }
            
        }
        
        
        
        

/// <summary>
/// Returns the _errorFunc list to ListPool and clears the field so this object no longer refers to
/// the pooled list; this override touches nothing else.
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
