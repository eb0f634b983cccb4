// Replacement for the xLua runtime: the Lua C API (Lua 5.4 from the KeraLua package's native library)
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace XLua.LuaDLL
{
    public static unsafe class Lua
    {
        private const string DLL = "lua54";
        public const int LUA_REGISTRYINDEX = -1001000;
        public const int LUA_TNONE = -1, LUA_TNIL = 0, LUA_TBOOLEAN = 1, LUA_TLIGHTUSERDATA = 2, LUA_TNUMBER = 3, LUA_TSTRING = 4, LUA_TTABLE = 5, LUA_TFUNCTION = 6, LUA_TUSERDATA = 7, LUA_TTHREAD = 8;

        [DllImport(DLL)] public static extern int lua_gettop(IntPtr L);
        [DllImport(DLL)] public static extern void lua_settop(IntPtr L, int idx);
        [DllImport(DLL)] public static extern int lua_absindex(IntPtr L, int idx);
        [DllImport(DLL)] public static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(DLL)] public static extern void lua_rotate(IntPtr L, int idx, int n);
        [DllImport(DLL)] public static extern int lua_type(IntPtr L, int idx);
        [DllImport(DLL)] public static extern int lua_isinteger(IntPtr L, int idx);
        [DllImport(DLL)] public static extern double lua_tonumberx(IntPtr L, int idx, IntPtr isnum);
        [DllImport(DLL)] public static extern long lua_tointegerx(IntPtr L, int idx, IntPtr isnum);
        [DllImport(DLL, EntryPoint = "lua_toboolean")] private static extern int toboolean(IntPtr L, int idx);
        [DllImport(DLL)] public static extern byte* lua_tolstring(IntPtr L, int idx, out UIntPtr len);
        [DllImport(DLL)] public static extern IntPtr lua_touserdata(IntPtr L, int idx);
        [DllImport(DLL)] public static extern IntPtr lua_tothread(IntPtr L, int idx);
        [DllImport(DLL)] public static extern IntPtr lua_topointer(IntPtr L, int idx);
        [DllImport(DLL)] public static extern ulong lua_rawlen(IntPtr L, int idx);
        [DllImport(DLL)] public static extern void lua_pushnil(IntPtr L);
        [DllImport(DLL)] public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(DLL)] public static extern void lua_pushinteger(IntPtr L, long n);
        [DllImport(DLL)] public static extern IntPtr lua_pushlstring(IntPtr L, byte* s, UIntPtr len);
        [DllImport(DLL, EntryPoint = "lua_pushboolean")] private static extern void pushboolean(IntPtr L, int b);
        [DllImport(DLL)] public static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(DLL)] public static extern int lua_getfield(IntPtr L, int idx, string k);
        [DllImport(DLL)] public static extern int lua_rawget(IntPtr L, int idx);
        [DllImport(DLL)] public static extern int lua_rawgeti(IntPtr L, int idx, long n);
        [DllImport(DLL)] public static extern void lua_rawseti(IntPtr L, int idx, long n);
        [DllImport(DLL)] public static extern int lua_rawequal(IntPtr L, int a, int b);
        [DllImport(DLL)] public static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(DLL)] public static extern IntPtr lua_newuserdatauv(IntPtr L, UIntPtr size, int nuv);
        [DllImport(DLL)] public static extern int lua_setmetatable(IntPtr L, int idx);
        [DllImport(DLL)] public static extern int lua_getmetatable(IntPtr L, int idx);
        [DllImport(DLL)] public static extern int lua_next(IntPtr L, int idx);
        [DllImport(DLL)] public static extern int lua_pcallk(IntPtr L, int nargs, int nresults, int errfunc, IntPtr ctx, IntPtr k);
        [DllImport(DLL)] public static extern int lua_gc(IntPtr L, int what, int data);
        [DllImport(DLL)] public static extern int luaL_loadbufferx(IntPtr L, byte* buff, UIntPtr size, string name, string mode);
        [DllImport(DLL)] public static extern int luaL_ref(IntPtr L, int t);
        [DllImport(DLL)] public static extern void luaL_unref(IntPtr L, int t, int r);

        public static int lua_upvalueindex(int i) => LUA_REGISTRYINDEX - i;
        public static void lua_pop(IntPtr L, int n) => lua_settop(L, -n - 1);
        public static void lua_remove(IntPtr L, int idx) { lua_rotate(L, idx, -1); lua_pop(L, 1); }
        public static void lua_insert(IntPtr L, int idx) => lua_rotate(L, idx, 1);
        public static bool lua_isfunction(IntPtr L, int idx) => lua_type(L, idx) == LUA_TFUNCTION;
        public static int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc) => lua_pcallk(L, nargs, nresults, errfunc, IntPtr.Zero, IntPtr.Zero);
        public static double lua_tonumber(IntPtr L, int idx) => lua_tonumberx(L, idx, IntPtr.Zero);
        public static long lua_toint64(IntPtr L, int idx) => lua_tointegerx(L, idx, IntPtr.Zero);
        public static int xlua_tointeger(IntPtr L, int idx) => (int) lua_tointegerx(L, idx, IntPtr.Zero);
        public static bool lua_toboolean(IntPtr L, int idx) => toboolean(L, idx) != 0;
        public static void xlua_pushinteger(IntPtr L, int n) => lua_pushinteger(L, n);
        public static void lua_pushint64(IntPtr L, long n) => lua_pushinteger(L, n);
        public static void lua_pushboolean(IntPtr L, bool b) => pushboolean(L, b ? 1 : 0);
        public static int lua_getref(IntPtr L, int reference) => lua_rawgeti(L, LUA_REGISTRYINDEX, reference);
        public static int luaL_ref(IntPtr L) => luaL_ref(L, LUA_REGISTRYINDEX);
        public static void lua_unref(IntPtr L, int reference) => luaL_unref(L, LUA_REGISTRYINDEX, reference);

        public static int load_error_func(IntPtr L, int reference)
        {
            lua_getref(L, reference);
            return lua_gettop(L);
        }

        public static string lua_tostring(IntPtr L, int idx)
        {
            var p = lua_tolstring(L, idx, out var len);
            return p == null ? null : Encoding.UTF8.GetString(p, (int) len);
        }

        public static byte[] lua_tobytes(IntPtr L, int idx)
        {
            var p = lua_tolstring(L, idx, out var len);
            return p == null ? null : new ReadOnlySpan<byte>(p, (int) len).ToArray();
        }

        public static void lua_pushstring(IntPtr L, string s)
        {
            if (s == null) lua_pushnil(L);
            else lua_pushstring(L, Encoding.UTF8.GetBytes(s));
        }

        public static void lua_pushstring(IntPtr L, byte[] s)
        {
            fixed (byte* p = s) lua_pushlstring(L, p, (UIntPtr) s.Length);
        }

        public static void xlua_pushasciistring(IntPtr L, string s) => lua_pushstring(L, s);

        public static int xluaL_loadbuffer(IntPtr L, byte* buff, int size, string name) => luaL_loadbufferx(L, buff, (UIntPtr) size, name, null);

        // Raised as a C# exception: the callback guard turns it into a Lua error, so no longjmp crosses managed frames.
        public static int luaL_error(IntPtr L, string message) => throw new LuaException(message);

        // Protected t[k]: the key on top is replaced by the value (or by the error message when non-zero is returned).
        public static int xlua_pgettable(IntPtr L, int idx)
        {
            idx = lua_absindex(L, idx);
            // Unlike xLua's native function, this needs the xlua_pget function that LuaEnv's
            // start-up chunk stores in the registry; the rotate turns key, function, table into
            // function, table, key, so the protected call is xlua_pget(t, k).
            lua_getfield(L, LUA_REGISTRYINDEX, "xlua_pget");
            lua_pushvalue(L, idx);
            lua_rotate(L, -3, -1);
            return lua_pcall(L, 2, 1, 0);
        }

        // Protected t[k] = v with key and value on top; both are popped.
        public static int xlua_psettable(IntPtr L, int idx)
        {
            idx = lua_absindex(L, idx);
            // Likewise needs xlua_pset from the registry; the rotate turns key, value, function,
            // table into function, table, key, value for the three-argument protected call.
            lua_getfield(L, LUA_REGISTRYINDEX, "xlua_pset");
            lua_pushvalue(L, idx);
            lua_rotate(L, -4, -2);
            return lua_pcall(L, 3, 0, 0);
        }
    }
}
