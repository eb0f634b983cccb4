/*
 * Presents a script table as an attack source for combat logic. The method-style members look up a
 * function of the same name on the table and call it with the table as first argument, under the
 * environment lock and error handler. Names that turn out not to be functions are cached, so later
 * calls return defaults without entering the script. The property-style members instead read a
 * plain field of the table on every access, with no cache and no error handler, and convert it to
 * the C# type. Every path leaves the Lua stack at the height it found.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LuaAPI = XLua.LuaDLL.Lua;
namespace XLua.CSObjectWrap
{
    public class gameaimachinevoIAttackSourceBridge : LuaBase, game.ai.machine.vo.IAttackSource
    {
        /// <summary>
        /// Missing-function names for getBuffProperty, canBreak and setStyle only; the property
        /// getters never read or fill it. The list comes from ListPool on the first miss and is
        /// released in DisposeSelf.
        /// </summary>
        private List<string> _errorFunc;
        /// <summary>
        /// Static factory that returns a new bridge bound to the script table under the given
        /// registry reference.
        /// </summary>
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new gameaimachinevoIAttackSourceBridge(reference, luaenv);
        }
        public gameaimachinevoIAttackSourceBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        float game.ai.machine.vo.IAttackSource.getBuffProperty(int type)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null &&  _errorFunc.Contains("getBuffProperty"))
                {
                    return default(float);
                }
                var L = luaEnv.L;
                // Example: with 2 values already on the stack, errFunc is 3, the table lands at 4
                // and the fetched field at 5. errFunc - 1 = 2 is the height every exit restores.
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "getBuffProperty");
                if (0 != LuaAPI.xlua_pgettable(L,-2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                // A non-function field is cached as missing, and this and every later call return
                // 0 without running the script.
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if(_errorFunc == null)
                    {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("getBuffProperty");
                    return default(float);
                }
                // Moves the table above the function so that it becomes the first argument of the
                // call.
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // type is pushed as a Lua integer. pcall then counts 2 arguments (the table and
                // type) and keeps 1 result.
                LuaAPI.xlua_pushinteger(L, type);
                if (LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                // The result is read at errFunc + 1, slot 4 in the example. Under the Lua C API a
                // non-numeric result reads as 0, and the double is narrowed to float.
                float __gen_ret = (float)LuaAPI.lua_tonumber(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }
        int game.ai.machine.vo.IAttackSource.canBreak(game.ai.machine.vo.IAttackSource other)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null &&  _errorFunc.Contains("canBreak"))
                {
                    return default(int);
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                // The translator is needed because the other source is a C# object and not a
                // primitive value.
                var translator_arg_2 = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "canBreak");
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
                    _errorFunc.Add("canBreak");
                    return default(int);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // PushAny chooses how to push from other's runtime value, whatever class
                // implements the interface.
                translator_arg_2.PushAny(L, other);
                if (LuaAPI.lua_pcall(L, 2, 1, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                // The integer result is read from just above the handler before the stack is
                // restored.
                int __gen_ret = LuaAPI.xlua_tointeger(L, errFunc + 1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return __gen_ret;
            }
        }
        
        void game.ai.machine.vo.IAttackSource.setStyle(int type, string style)
        {
            lock (luaEnv.luaEnvLock)
            {
                if(_errorFunc != null &&  _errorFunc.Contains("setStyle"))
                {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "setStyle");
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
                    _errorFunc.Add("setStyle");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, type);
                // style goes in as a Lua string. With the table and type this gives the 3
                // arguments pcall expects, and no result is kept.
                LuaAPI.lua_pushstring(L, style);
                if (LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }

        /// <summary>
        /// Reads the uuid field directly instead of calling a function. It does not use the
        /// missing-name cache, so every access repeats the lookup.
        /// </summary>
        long game.ai.machine.vo.IAttackSource.uuid
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    // No error handler is pushed here. The starting top is saved so that a failing
                    // lookup can be unwound to it.
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "uuid");
                    // A protected field lookup that leaves [..., table, value] on the stack.
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // lua_toint64 keeps the full 64-bit value rather than going through a
                        // double.
                        long __gen_ret = LuaAPI.lua_toint64(L, -1);
                        // Pops the value and the table, the two slots pushed above, which restores
                        // oldTop.
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        object game.ai.machine.vo.IAttackSource.fxlist
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    var translator_return_1 = luaEnv.translator as WrapPusher;
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "fxlist");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // Hands back the field as a plain object through the translator, with no
                        // narrowing to a more specific type.
                        object __gen_ret = translator_return_1.GetObject(L, -1, typeof(object));
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        float game.ai.machine.vo.IAttackSource.minRange
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "minRange");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // Under the Lua C API a nil or non-numeric field reads as 0, so a table
                        // without minRange reports 0.
                        float __gen_ret = (float)LuaAPI.lua_tonumber(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        float game.ai.machine.vo.IAttackSource.maxRange
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "maxRange");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // Read the same way as minRange. Nothing here checks that maxRange is at
                        // least minRange.
                        float __gen_ret = (float)LuaAPI.lua_tonumber(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        float game.ai.machine.vo.IAttackSource.animSpeed
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "animSpeed");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // A missing animSpeed field also reads as 0, not as any other default.
                        float __gen_ret = (float)LuaAPI.lua_tonumber(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        float game.ai.machine.vo.IAttackSource.fireRangeMul
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "fireRangeMul");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // The double from Lua is narrowed to float, so very large or very precise
                        // values lose digits.
                        float __gen_ret = (float)LuaAPI.lua_tonumber(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        int game.ai.machine.vo.IAttackSource.locateMode
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "locateMode");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // The field is read as a 32-bit int.
                        int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        string game.ai.machine.vo.IAttackSource.locatePrefab
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "locatePrefab");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // A nil field has no string form under the Lua C API, so a table without
                        // locatePrefab gives no prefab string.
                        string __gen_ret = LuaAPI.lua_tostring(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        long game.ai.machine.vo.IAttackSource.skillId
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "skillId");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // skillId is read as 64 bits, while typeSkillId below is read as a 32-bit
                        // int.
                        long __gen_ret = LuaAPI.lua_toint64(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        int game.ai.machine.vo.IAttackSource.typeSkillId
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "typeSkillId");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        int game.ai.machine.vo.IAttackSource.fireMode
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "fireMode");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // Like locateMode, the value goes through xlua_tointeger and is read as a
                        // 32-bit int.
                        int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        float game.ai.machine.vo.IAttackSource.cd
        {
            get
            {
lock (luaEnv.luaEnvLock)
                {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "cd");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    
                        // cd is read like the range fields: a missing value reads as 0.
                        float __gen_ret = (float)LuaAPI.lua_tonumber(L, -1);
                        LuaAPI.lua_pop(L, 2);
                        return __gen_ret;
                }
            }
        }

        /// <summary>
        /// Releases the missing-name list before nulling the field, so the pooled list is handed
        /// back only once and never reused here.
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
