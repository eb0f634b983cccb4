// Replacement for the xLua runtime: C# handle on a Lua function
using System;
using System.Collections.Generic;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public class LuaFunction : LuaBase
    {
        public LuaFunction(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        // Stack from the returned top n: error handler at n+1, function at n+2, then the arguments.
        private int begin(out IntPtr L, out ObjectTranslator t)
        {
            if (luaEnv.disposed) throw new ObjectDisposedException("LuaEnv");
            L = luaEnv.L;
            t = luaEnv.translator;
            var top = LuaAPI.lua_gettop(L);
            LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            LuaAPI.lua_getref(L, luaReference);
            return top;
        }

        private void call(IntPtr L, int top, int nArgs, int nResults)
        {
            if (LuaAPI.lua_pcall(L, nArgs, nResults, top + 1) != 0) luaEnv.ThrowExceptionFromError(top);
        }

        private void end(IntPtr L, int top, int nArgs)
        {
            call(L, top, nArgs, 0);
            LuaAPI.lua_settop(L, top);
        }

        private TResult result<TResult>(IntPtr L, int top, int nArgs)
        {
            call(L, top, nArgs, 1);
            try
            {
                luaEnv.translator.Get(L, -1, out TResult r);
                return r;
            }
            finally
            {
                LuaAPI.lua_settop(L, top);
            }
        }

        public void Action()
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out _);
                end(L, top, 0);
            }
        }

        public void Action<T1>(T1 a1)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                end(L, top, 1);
            }
        }

        public void Action<T1, T2>(T1 a1, T2 a2)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                t.PushByType(L, a2);
                end(L, top, 2);
            }
        }

        public void Action<T1, T2, T3>(T1 a1, T2 a2, T3 a3)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                t.PushByType(L, a2);
                t.PushByType(L, a3);
                end(L, top, 3);
            }
        }

        public void Action<T1, T2, T3, T4>(T1 a1, T2 a2, T3 a3, T4 a4)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                t.PushByType(L, a2);
                t.PushByType(L, a3);
                t.PushByType(L, a4);
                end(L, top, 4);
            }
        }

        public void Action<T1, T2, T3, T4, T5>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                t.PushByType(L, a2);
                t.PushByType(L, a3);
                t.PushByType(L, a4);
                t.PushByType(L, a5);
                end(L, top, 5);
            }
        }

        public void Action<T1, T2, T3, T4, T5, T6>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                t.PushByType(L, a2);
                t.PushByType(L, a3);
                t.PushByType(L, a4);
                t.PushByType(L, a5);
                t.PushByType(L, a6);
                end(L, top, 6);
            }
        }

        public TResult Func<TResult>()
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out _);
                return result<TResult>(L, top, 0);
            }
        }

        public TResult Func<T1, TResult>(T1 a1)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                return result<TResult>(L, top, 1);
            }
        }

        public TResult Func<T1, T2, TResult>(T1 a1, T2 a2)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                t.PushByType(L, a2);
                return result<TResult>(L, top, 2);
            }
        }

        public TResult Func<T1, T2, T3, TResult>(T1 a1, T2 a2, T3 a3)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                t.PushByType(L, a2);
                t.PushByType(L, a3);
                return result<TResult>(L, top, 3);
            }
        }

        public TResult Func<T1, T2, T3, T4, TResult>(T1 a1, T2 a2, T3 a3, T4 a4)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                t.PushByType(L, a1);
                t.PushByType(L, a2);
                t.PushByType(L, a3);
                t.PushByType(L, a4);
                return result<TResult>(L, top, 4);
            }
        }

        // All results, converted as for an object target.
        public object[] Call(params object[] args)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                foreach (var a in args) t.PushAny(L, a);
                call(L, top, args.Length, -1);
                var list = new List<object>();
                for (int i = top + 2, n = LuaAPI.lua_gettop(L); i <= n; i++) list.Add(t.GetObject(L, i, typeof(object)));
                LuaAPI.lua_settop(L, top);
                return list.ToArray();
            }
        }

        // Body of the delegates made by ObjectTranslator.
        internal object invoke(object[] args, Type returnType)
        {
            lock (luaEnv.luaEnvLock)
            {
                var top = begin(out var L, out var t);
                foreach (var a in args) t.PushAny(L, a);
                if (returnType == typeof(void))
                {
                    end(L, top, args.Length);
                    return null;
                }
                call(L, top, args.Length, 1);
                try
                {
                    return t.GetObject(L, -1, returnType);
                }
                finally
                {
                    LuaAPI.lua_settop(L, top);
                }
            }
        }

        public override string ToString()
        {
            return "function :" + luaReference;
        }
    }
}
