// Replacement for the xLua runtime: C# handle on a Lua table
using System;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public class LuaTable : LuaBase
    {
        public LuaTable(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        // Leaves t[key] on top (metamethods apply) and returns the old top.
        private int fetch<TKey>(IntPtr L, TKey key)
        {
            var top = push(L);
            luaEnv.translator.PushByType(L, key);
            if (LuaAPI.xlua_pgettable(L, -2) != 0) luaEnv.ThrowExceptionFromError(top);
            return top;
        }

        public T Get<T>(string key)
        {
            Get(key, out T value);
            return value;
        }

        public TValue Get<TKey, TValue>(TKey key)
        {
            Get(key, out TValue value);
            return value;
        }

        public void Get<TKey, TValue>(TKey key, out TValue value)
        {
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.L;
                var top = fetch(L, key);
                try
                {
                    luaEnv.translator.Get(L, -1, out value);
                }
                finally
                {
                    LuaAPI.lua_settop(L, top);
                }
            }
        }

        public bool TryGet<T>(string key, out T value)
        {
            return TryGet<string, T>(key, out value);
        }

        // False when the value is nil or cannot become TValue.
        public bool TryGet<TKey, TValue>(TKey key, out TValue value)
        {
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.L;
                var top = fetch(L, key);
                try
                {
                    value = default;
                    if (LuaAPI.lua_type(L, -1) <= LuaAPI.LUA_TNIL || !luaEnv.translator.Compatible(L, -1, typeof(TValue))) return false;
                    luaEnv.translator.Get(L, -1, out value);
                    return true;
                }
                finally
                {
                    LuaAPI.lua_settop(L, top);
                }
            }
        }

        public bool ContainsKey<TKey>(TKey key)
        {
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.L;
                var top = fetch(L, key);
                var r = LuaAPI.lua_type(L, -1) > LuaAPI.LUA_TNIL;
                LuaAPI.lua_settop(L, top);
                return r;
            }
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.L;
                var top = push(L);
                luaEnv.translator.PushByType(L, key);
                luaEnv.translator.PushByType(L, value);
                if (LuaAPI.xlua_psettable(L, -3) != 0) luaEnv.ThrowExceptionFromError(top);
                LuaAPI.lua_settop(L, top);
            }
        }

        public int Length
        {
            get
            {
                var L = luaEnv.L;
                var top = push(L);
                var n = (int) LuaAPI.lua_rawlen(L, -1);
                LuaAPI.lua_settop(L, top);
                return n;
            }
        }

        // Raw traversal; pairs whose key or value cannot become TKey/TValue are skipped.
        public void ForEach<TKey, TValue>(Action<TKey, TValue> action)
        {
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.L;
                var t = luaEnv.translator;
                var top = push(L);
                try
                {
                    LuaAPI.lua_pushnil(L);
                    while (LuaAPI.lua_next(L, -2) != 0)
                    {
                        if (t.Compatible(L, -2, typeof(TKey)) && t.Compatible(L, -1, typeof(TValue)))
                        {
                            t.Get(L, -2, out TKey k);
                            t.Get(L, -1, out TValue v);
                            action(k, v);
                        }
                        LuaAPI.lua_pop(L, 1);
                    }
                }
                finally
                {
                    LuaAPI.lua_settop(L, top);
                }
            }
        }

        public override string ToString()
        {
            return "table :" + luaReference;
        }
    }
}
