/*
 * Calls a Lua function through the raw xLua stack API with a fixed number of typed arguments, and
 * reads either one typed result or none.
 */
namespace game.ui {
    using XLua;
    using XLua.LuaDLL;

    //we don't want to add XLua.Extention.cs to framework, use this to call lua
    static class LuaFunctionExtent {
#region invoke

        public static TResult Func<T1, T2, T3, T4, T5, TResult>(this LuaFunction call, T1 a1, T2 a2, T3 a3, T4 a4
            , T5 a5) {
            var L = call.luaEnv.L;
            var translator = call.luaEnv.translator;
            // Stack layout from a starting top n: the error handler is at n+1, the function at
            // n+2, and the arguments at n+3 to n+7. After pcall the single result sits at n+2,
            // which is index -1.
            var oldTop = Lua.lua_gettop(L);
            var errorFunc = Lua.load_error_func(L, call.luaEnv.errorFuncRef);
            Lua.lua_getref(L, call.luaReference);
            translator.PushByType(L, a1);
            translator.PushByType(L, a2);
            translator.PushByType(L, a3);
            translator.PushByType(L, a4);
            translator.PushByType(L, a5);
            // A nonzero status means the Lua call failed, and the error is raised as a C#
            // exception.
            if (Lua.lua_pcall(L, 5, 1, errorFunc) != 0) {
                call.luaEnv.ThrowExceptionFromError(oldTop);
            }

            TResult ret;
            try {
                translator.Get(L, -1, out ret);
            }
            finally {
                // Restoring the saved top in finally pops both the handler and the result, even
                // when converting the result throws.
                Lua.lua_settop(L, oldTop);
            }

            return ret;
        }

#endregion

#region notification

        public static void Action<T1, T2, T3, T4, T5, T6, T7>(this LuaFunction call, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5,
            T6 a6, T7 a7) {
            var L = call.luaEnv.L;
            var translator = call.luaEnv.translator;
            var oldTop = Lua.lua_gettop(L);
            var errorFunc = Lua.load_error_func(L, call.luaEnv.errorFuncRef);
            Lua.lua_getref(L, call.luaReference);
            translator.PushByType(L, a1);
            translator.PushByType(L, a2);
            translator.PushByType(L, a3);
            translator.PushByType(L, a4);
            translator.PushByType(L, a5);
            translator.PushByType(L, a6);
            translator.PushByType(L, a7);
            if (Lua.lua_pcall(L, 7, 0, errorFunc) != 0) {
                call.luaEnv.ThrowExceptionFromError(oldTop);
            }

            // Drops the error handler so that repeated calls do not grow the Lua stack.
            Lua.lua_settop(L, oldTop);
        }

#endregion
    }
}
