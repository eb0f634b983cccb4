// Replacement for the xLua runtime: the Lua state (KeraLua's Lua 5.4) with chunk running, references and GC; calls into the state hold luaEnvLock, as the generated bridges do
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public class LuaEnv : IDisposable
    {
        private const string INIT = @"
local index, newindex, gc, tostr, call, eq, findtype, searcher, log = ...
local function check(ok, ...) if ok then return ... end error((...), 2) end
local function wrap(f) return function(...) return check(f(...)) end end
local reg = debug.getregistry()
reg.xlua_wrap = wrap
reg.xlua_pget = function(t, k) return t[k] end
reg.xlua_pset = function(t, k, v) t[k] = v end
reg.xlua_cache = setmetatable({}, {__mode = 'v'})
reg.xlua_meta = {__index = wrap(index), __newindex = wrap(newindex), __gc = gc, __tostring = wrap(tostr), __call = wrap(call), __eq = wrap(eq), __name = 'CSObject'}
local find = wrap(findtype)
local function namespace(prefix)
    return setmetatable({}, {__index = function(t, k)
        local name = prefix and prefix .. '.' .. k or k
        local v = find(name) or namespace(name)
        rawset(t, k, v)
        return v
    end})
end
CS = namespace(nil)
table.insert(package.searchers, 2, wrap(searcher))
log = wrap(log)
print = function(...)
    local t = table.pack(...)
    for i = 1, t.n do t[i] = tostring(t[i]) end
    log(table.concat(t, '\t'))
end
return function(e) return debug.traceback(tostring(e), 2) end
";

        private static readonly Dictionary<IntPtr, LuaEnv> s_envs = new Dictionary<IntPtr, LuaEnv>();
        private KeraLua.Lua _state;
        private readonly ConcurrentQueue<int> _released = new ConcurrentQueue<int>();
        public readonly object luaEnvLock = new object();
        public IntPtr L { get; private set; }
        public int errorFuncRef { get; private set; }
        public ObjectTranslator translator { get; private set; }
        public LuaTable Global { get; private set; }
        public bool disposed { get; private set; }

        // Tried by require before the file searchers; returns -1 when it has nothing for the name.
        public Func<IntPtr, string, int> unsafeLoader;

        public LuaEnv()
        {
            _state = new KeraLua.Lua(true);
            L = _state.Handle;
            lock (s_envs) s_envs[L] = this;
            translator = new WrapPusher(this);
            load(Encoding.UTF8.GetBytes(INIT), "init");
            foreach (var f in ObjectTranslator.callbacks) LuaAPI.lua_pushcclosure(L, f, 0);
            if (LuaAPI.lua_pcall(L, 9, 1, 0) != 0) ThrowExceptionFromError(0);
            errorFuncRef = LuaAPI.luaL_ref(L);
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, 2);
            Global = new LuaTable(LuaAPI.luaL_ref(L), this);
        }

        // The env of any thread of a state, found through the registry's main-thread slot.
        internal static LuaEnv From(IntPtr L)
        {
            LuaAPI.lua_rawgeti(L, LuaAPI.LUA_REGISTRYINDEX, 1);
            var main = LuaAPI.lua_tothread(L, -1);
            LuaAPI.lua_pop(L, 1);
            lock (s_envs) return s_envs[main];
        }

        private unsafe void load(byte[] chunk, string chunkName)
        {
            fixed (byte* p = chunk)
                if (LuaAPI.xluaL_loadbuffer(L, p, chunk.Length, chunkName) != 0) ThrowExceptionFromError(LuaAPI.lua_gettop(L) - 1);
        }

        /// <summary>
        /// Takes no environment table; xLua's DoString accepts an optional one and makes it the
        /// chunk's environment.
        /// </summary>
        public object[] DoString(byte[] chunk, string chunkName = "chunk")
        {
            lock (luaEnvLock)
            {
                load(chunk, chunkName);
                using (var f = new LuaFunction(LuaAPI.luaL_ref(L), this))
                    return f.Call();
            }
        }

        public object[] DoString(string chunk, string chunkName = "chunk")
        {
            return DoString(Encoding.UTF8.GetBytes(chunk), chunkName);
        }

        public T DoString<T>(string chunk, string chunkName = "chunk")
        {
            lock (luaEnvLock)
            {
                load(Encoding.UTF8.GetBytes(chunk), chunkName);
                using (var f = new LuaFunction(LuaAPI.luaL_ref(L), this))
                    return f.Func<T>();
            }
        }

        public LuaTable NewTable()
        {
            lock (luaEnvLock)
            {
                LuaAPI.lua_createtable(L, 0, 0);
                return new LuaTable(LuaAPI.luaL_ref(L), this);
            }
        }

        public void ThrowExceptionFromError(int oldTop)
        {
            // Only a string error is kept, and any other error object becomes the fixed message;
            // xLua's version reads the error as any object and rethrows it unchanged when it is a
            // C# exception.
            var err = LuaAPI.lua_tostring(L, -1) ?? "error object is not a string";
            LuaAPI.lua_settop(L, oldTop);
            throw new LuaException(err);
        }

        // A finalizer only queues the reference; Tick and FullGc release it on the Lua thread.
        internal void ReleaseReference(int reference, bool now)
        {
            if (disposed) return;
            if (now) lock (luaEnvLock) LuaAPI.lua_unref(L, reference);
            else _released.Enqueue(reference);
        }

        public void Tick()
        {
            lock (luaEnvLock)
            {
                while (_released.TryDequeue(out var r))
                    if (!disposed) LuaAPI.lua_unref(L, r);
            }
        }

        public void FullGc()
        {
            lock (luaEnvLock)
            {
                // Drains the release queue first, which xLua's FullGc does not do; lua_gc option 2
                // then runs a full collection as there.
                Tick();
                LuaAPI.lua_gc(L, 2, 0);
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            // xLua's Dispose throws while C# delegates still hold Lua functions; this one closes
            // the state regardless.
            Global.Dispose();
            disposed = true;
            _state.Close();
            lock (s_envs) s_envs.Remove(L);
            L = IntPtr.Zero;
        }
    }
}
