// Replacement for the xLua runtime: base of C# handles on Lua values (a registry reference)
using System;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public abstract class LuaBase : IDisposable
    {
        protected bool disposed;
        public readonly int luaReference;
        public readonly LuaEnv luaEnv;

        protected LuaBase(int reference, LuaEnv luaenv)
        {
            luaReference = reference;
            luaEnv = luaenv;
        }

        ~LuaBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the reference even when it is 0 and keeps luaEnv set; xLua's version skips
        /// reference 0 and clears luaEnv afterwards.
        /// </summary>
        public virtual void Dispose(bool disposeManagedResources)
        {
            if (disposed) return;
            disposed = true;
            if (disposeManagedResources) DisposeSelf();
            luaEnv.ReleaseReference(luaReference, disposeManagedResources);
        }

        protected virtual void DisposeSelf()
        {
        }

        internal int push(IntPtr L)
        {
            if (luaEnv.disposed) throw new ObjectDisposedException("LuaEnv");
            var top = LuaAPI.lua_gettop(L);
            LuaAPI.lua_getref(L, luaReference);
            return top;
        }

        public T Cast<T>()
        {
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.L;
                var top = push(L);
                try
                {
                    return (T) luaEnv.translator.GetObject(L, -1, typeof(T));
                }
                finally
                {
                    LuaAPI.lua_settop(L, top);
                }
            }
        }

        public static implicit operator bool(LuaBase b)
        {
            return b is not null && !b.disposed;
        }
    }
}
