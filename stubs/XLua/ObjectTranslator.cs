// Replacement for the xLua runtime: C#/Lua value conversion and reflection access from Lua to C# objects (overloads marked [BlackList] are tried last)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
    public unsafe class ObjectTranslator
    {
        private sealed class TypeRef
        {
            public Type type;
        }

        private sealed class Methods
        {
            public MethodBase[] list;
            public bool isStatic;
        }

        public List<Assembly> assemblies = new List<Assembly>();
        private readonly LuaEnv luaEnv;
        private readonly List<object> objects = new List<object>();
        private readonly Stack<int> freeSlots = new Stack<int>();
        private readonly Dictionary<object, int> reverse = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<Type, TypeRef> typeRefs = new Dictionary<Type, TypeRef>();
        private readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private readonly Dictionary<(Type, string, bool), object> members = new Dictionary<(Type, string, bool), object>();
        private readonly Dictionary<(IntPtr, Type), WeakReference<Delegate>> delegates = new Dictionary<(IntPtr, Type), WeakReference<Delegate>>();
        private readonly Dictionary<Type, MethodInfo> bridges = new Dictionary<Type, MethodInfo>();
        private static readonly MethodInfo s_invoke = typeof(LuaFunction).GetMethod("invoke", BindingFlags.NonPublic | BindingFlags.Instance);

        public ObjectTranslator(LuaEnv env)
        {
            luaEnv = env;
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
        }

        internal static IntPtr[] callbacks => new[]
        {
            (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &Index, (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &NewIndex,
            (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &Gc, (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &ToStr,
            (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &Call, (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &Eq,
            (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &FindType, (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &Searcher,
            (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &Print,
        };

        // Every C# callback answers (true, results...) or (false, message); a Lua wrapper raises the error,
        // so no Lua error ever unwinds through managed frames.
        private static int guard(IntPtr L, Func<ObjectTranslator, int> f)
        {
            try
            {
                var n = f(LuaEnv.From(L).translator);
                LuaAPI.lua_pushboolean(L, true);
                LuaAPI.lua_insert(L, -n - 1);
                return n + 1;
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                LuaAPI.lua_settop(L, 0);
                LuaAPI.lua_pushboolean(L, false);
                LuaAPI.lua_pushstring(L, e is LuaException ? e.Message : "c# exception:" + e);
                return 2;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int Index(IntPtr L) => guard(L, t => t.index(L));

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int NewIndex(IntPtr L) => guard(L, t => t.newIndex(L));

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int ToStr(IntPtr L) => guard(L, t =>
        {
            // This stub gives just the object's ToString(), or "null" when no object is found;
            // xLua's __tostring appends ": " and the object's hash code, and gives "<invalid c#
            // object>" when there is no object.
            LuaAPI.lua_pushstring(L, t.ToObj(L, 1)?.ToString() ?? "null");
            return 1;
        });

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int Eq(IntPtr L) => guard(L, t =>
        {
            LuaAPI.lua_pushboolean(L, Equals(t.ToObj(L, 1), t.ToObj(L, 2)));
            return 1;
        });

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int Call(IntPtr L) => guard(L, t =>
        {
            var o = t.ToObj(L, 1);
            if (o is Delegate d) return t.invoke(L, new MethodBase[] { d.GetType().GetMethod("Invoke") }, d, 2);
            var type = ((TypeRef) o).type;
            if (LuaAPI.lua_gettop(L) == 1 && type.IsValueType)
            {
                t.pushObject(L, Activator.CreateInstance(type));
                return 1;
            }
            return t.invoke(L, type.GetConstructors(), null, 2);
        });

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int MethodCall(IntPtr L) => guard(L, t =>
        {
            var g = (Methods) t.ToObj(L, LuaAPI.lua_upvalueindex(1));
            return g.isStatic ? t.invoke(L, g.list, null, 1) : t.invoke(L, g.list, t.ToObj(L, 1), 2);
        });

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int Gc(IntPtr L)
        {
            // This stub swallows any exception thrown while releasing the slot and returns 0;
            // xLua's collector callback reports it as a Lua error.
            try
            {
                LuaEnv.From(L).translator.collect(L);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int FindType(IntPtr L) => guard(L, t =>
        {
            var name = LuaAPI.lua_tostring(L, 1);
            if (!t.types.TryGetValue(name, out var type))
            {
                foreach (var a in t.assemblies)
                    if ((type = a.GetType(name)) != null) break;
                t.types[name] = type;
            }
            if (type == null) LuaAPI.lua_pushnil(L);
            else t.pushType(L, type);
            return 1;
        });

        // package.searchers entry ahead of the file searchers: asks LuaEnv.unsafeLoader, which leaves a chunk
        // on the stack and returns 1, or returns -1 when it has nothing.
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int Searcher(IntPtr L) => guard(L, t =>
        {
            var name = LuaAPI.lua_tostring(L, 1);
            var loader = t.luaEnv.unsafeLoader;
            var top = LuaAPI.lua_gettop(L);
            if (loader != null && loader(L, name) != -1 && LuaAPI.lua_gettop(L) > top)
            {
                LuaAPI.lua_settop(L, top + 1);
                return 1;
            }
            LuaAPI.lua_settop(L, top);
            LuaAPI.lua_pushstring(L, "\n\tno unsafe loader for '" + name + "'");
            return 1;
        });

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int Print(IntPtr L) => guard(L, t =>
        {
            // Only the first argument is read here, as a string, and it is logged without a
            // prefix; xLua's print passes each argument through tostring, joins them with tabs and
            // logs the result with a "LUA: " prefix.
            var msg = LuaAPI.lua_tostring(L, 1);
            if (StaticLuaCallbacks.logger != null) StaticLuaCallbacks.logger.Log(msg);
            else Console.WriteLine(msg);
            return 0;
        });

        private int index(IntPtr L)
        {
            var o = ToObj(L, 1);
            var tr = o as TypeRef;
            if (tr == null && LuaAPI.lua_type(L, 2) == LuaAPI.LUA_TNUMBER && o is IList list)
            {
                PushAny(L, list[(int) LuaAPI.lua_toint64(L, 2)]);
                return 1;
            }
            var target = tr != null ? null : o;
            switch (member(L, tr != null ? tr.type : o.GetType(), LuaAPI.lua_tostring(L, 2), tr != null))
            {
                case FieldInfo f:
                    PushAny(L, f.GetValue(target));
                    break;
                case PropertyInfo p:
                    PushAny(L, p.GetValue(target));
                    break;
                case Type nested:
                    pushType(L, nested);
                    break;
                case int reference:
                    LuaAPI.lua_getref(L, reference);
                    break;
                default:
                    LuaAPI.lua_pushnil(L);
                    break;
            }
            return 1;
        }

        private int newIndex(IntPtr L)
        {
            var o = ToObj(L, 1);
            var tr = o as TypeRef;
            var target = tr != null ? null : o;
            var name = LuaAPI.lua_tostring(L, 2);
            switch (member(L, tr != null ? tr.type : o.GetType(), name, tr != null))
            {
                case FieldInfo f:
                    f.SetValue(target, GetObject(L, 3, f.FieldType));
                    break;
                case PropertyInfo p:
                    p.SetValue(target, GetObject(L, 3, p.PropertyType));
                    break;
                default:
                    throw new LuaException("cannot set " + name + " on " + o);
            }
            return 0;
        }

        // Field, property, nested type (static only) or a registry reference to the wrapped method closure.
        private object member(IntPtr L, Type type, string name, bool isStatic)
        {
            var key = (type, name, isStatic);
            if (members.TryGetValue(key, out var m)) return m;
            var flags = BindingFlags.Public | (isStatic ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
            m = type.GetFields(flags).FirstOrDefault(f => f.Name == name);
            m ??= type.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
            m ??= isStatic ? type.GetNestedType(name) : null;
            if (m == null)
            {
                var list = type.GetMethods(flags).Where(x => x.Name == name && !x.IsGenericMethodDefinition).OrderBy(x => x.IsDefined(typeof(BlackListAttribute), false)).ToArray<MethodBase>();
                if (list.Length > 0)
                {
                    LuaAPI.lua_getfield(L, LuaAPI.LUA_REGISTRYINDEX, "xlua_wrap");
                    pushObject(L, new Methods { list = list, isStatic = isStatic });
                    LuaAPI.lua_pushcclosure(L, (IntPtr) (delegate* unmanaged[Cdecl]<IntPtr, int>) &MethodCall, 1);
                    LuaAPI.lua_pcall(L, 1, 1, 0);
                    m = LuaAPI.luaL_ref(L);
                }
            }
            members[key] = m;
            return m;
        }

        private int invoke(IntPtr L, MethodBase[] list, object self, int first)
        {
            var n = LuaAPI.lua_gettop(L);
            foreach (var m in list)
            {
                var ps = m.GetParameters();
                if (!bind(L, ps, first, n, null)) continue;
                var args = new object[ps.Length];
                bind(L, ps, first, n, args);
                var r = m is ConstructorInfo c ? c.Invoke(args) : m.Invoke(self, args);
                var count = 0;
                if (m is ConstructorInfo || ((MethodInfo) m).ReturnType != typeof(void))
                {
                    PushAny(L, r);
                    count++;
                }
                for (int i = 0; i < ps.Length; i++)
                {
                    if (!ps[i].ParameterType.IsByRef || ps[i].IsIn) continue;
                    PushAny(L, args[i]);
                    count++;
                }
                return count;
            }
            throw new LuaException("invalid arguments to " + list.FirstOrDefault()?.DeclaringType + "." + list.FirstOrDefault()?.Name);
        }

        // Lua arguments from index j fill the parameters in order; out parameters take none.
        // With args null it only checks that the arguments fit.
        private bool bind(IntPtr L, ParameterInfo[] ps, int j, int n, object[] args)
        {
            for (int i = 0; i < ps.Length; i++)
            {
                var p = ps[i];
                var t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                if (p.IsOut && !p.IsIn)
                {
                    if (args != null) args[i] = t.IsValueType ? Activator.CreateInstance(t) : null;
                    continue;
                }
                if (j > n)
                {
                    if (!p.HasDefaultValue) return false;
                    if (args != null) args[i] = p.DefaultValue;
                    continue;
                }
                if (args == null && !Compatible(L, j, t)) return false;
                if (args != null) args[i] = GetObject(L, j, t);
                j++;
            }
            return j > n;
        }

        private void collect(IntPtr L)
        {
            var i = *(int*) LuaAPI.lua_touserdata(L, 1);
            var o = objects[i];
            if (o != null && reverse.TryGetValue(o, out var r) && r == i) reverse.Remove(o);
            objects[i] = null;
            freeSlots.Push(i);
        }

        internal object ToObj(IntPtr L, int idx)
        {
            if (LuaAPI.lua_type(L, idx) != LuaAPI.LUA_TUSERDATA || LuaAPI.lua_getmetatable(L, idx) == 0) return null;
            LuaAPI.lua_getfield(L, LuaAPI.LUA_REGISTRYINDEX, "xlua_meta");
            var ours = LuaAPI.lua_rawequal(L, -1, -2) != 0;
            LuaAPI.lua_pop(L, 2);
            return ours ? objects[*(int*) LuaAPI.lua_touserdata(L, idx)] : null;
        }

        private void pushType(IntPtr L, Type type)
        {
            if (!typeRefs.TryGetValue(type, out var r)) typeRefs[type] = r = new TypeRef { type = type };
            pushObject(L, r);
        }

        // Userdata holding a slot index; reference objects keep one userdata while it lives (weak cache).
        private void pushObject(IntPtr L, object o)
        {
            var byRef = !o.GetType().IsValueType;
            LuaAPI.lua_getfield(L, LuaAPI.LUA_REGISTRYINDEX, "xlua_cache");
            if (byRef && reverse.TryGetValue(o, out var i))
            {
                if (LuaAPI.lua_rawgeti(L, -1, i) == LuaAPI.LUA_TUSERDATA)
                {
                    LuaAPI.lua_remove(L, -2);
                    return;
                }
                LuaAPI.lua_pop(L, 1);
            }
            if (freeSlots.Count > 0) objects[i = freeSlots.Pop()] = o;
            else
            {
                i = objects.Count;
                objects.Add(o);
            }
            if (byRef) reverse[o] = i;
            *(int*) LuaAPI.lua_newuserdatauv(L, (UIntPtr) 4, 0) = i;
            LuaAPI.lua_getfield(L, LuaAPI.LUA_REGISTRYINDEX, "xlua_meta");
            LuaAPI.lua_setmetatable(L, -2);
            if (byRef)
            {
                LuaAPI.lua_pushvalue(L, -1);
                LuaAPI.lua_rawseti(L, -3, i);
            }
            LuaAPI.lua_remove(L, -2);
        }

        public void PushByType<T>(IntPtr L, T v)
        {
            PushAny(L, v);
        }

        public void PushAny(IntPtr L, object o)
        {
            if (o == null)
            {
                LuaAPI.lua_pushnil(L);
                return;
            }
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Boolean:
                    LuaAPI.lua_pushboolean(L, (bool) o);
                    return;
                case TypeCode.Char: case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    LuaAPI.lua_pushinteger(L, o is ulong u ? (long) u : Convert.ToInt64(o));
                    return;
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    LuaAPI.lua_pushnumber(L, Convert.ToDouble(o));
                    return;
                case TypeCode.String:
                    LuaAPI.lua_pushstring(L, (string) o);
                    return;
            }
            switch (o)
            {
                case byte[] bytes:
                    LuaAPI.lua_pushstring(L, bytes);
                    return;
                case LuaBase b:
                    LuaAPI.lua_getref(L, b.luaReference);
                    return;
                case Type type:
                    pushType(L, type);
                    return;
                default:
                    pushObject(L, o);
                    return;
            }
        }

        public void Get<T>(IntPtr L, int idx, out T v)
        {
            v = (T) GetObject(L, idx, typeof(T));
        }

        // Whether the Lua value at idx can become a t.
        public bool Compatible(IntPtr L, int idx, Type t)
        {
            var u = Nullable.GetUnderlyingType(t);
            if (t == typeof(object)) return true;
            switch (LuaAPI.lua_type(L, idx))
            {
                case LuaAPI.LUA_TNONE: case LuaAPI.LUA_TNIL:
                    return !t.IsValueType || u != null;
                case LuaAPI.LUA_TNUMBER:
                    t = u ?? t;
                    return (t.IsPrimitive && t != typeof(bool) && t != typeof(IntPtr)) || t.IsEnum || t == typeof(decimal);
                case LuaAPI.LUA_TSTRING:
                    return t == typeof(string) || t == typeof(byte[]);
                case LuaAPI.LUA_TBOOLEAN:
                    return (u ?? t) == typeof(bool);
                case LuaAPI.LUA_TTABLE:
                    return t.IsAssignableFrom(typeof(LuaTable)) || t.IsArray || t.IsInterface || (t != typeof(string) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !t.IsPrimitive);
                case LuaAPI.LUA_TFUNCTION:
                    return t.IsAssignableFrom(typeof(LuaFunction)) || (typeof(Delegate).IsAssignableFrom(t) && t != typeof(Delegate));
                case LuaAPI.LUA_TUSERDATA:
                    var o = ToObj(L, idx);
                    return o is TypeRef ? t == typeof(Type) : t.IsInstanceOfType(o);
                default:
                    return false;
            }
        }

        public object GetObject(IntPtr L, int idx, Type t)
        {
            if (t.IsByRef) t = t.GetElementType();
            var lt = LuaAPI.lua_type(L, idx);
            if (lt <= LuaAPI.LUA_TNIL) return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
            t = Nullable.GetUnderlyingType(t) ?? t;
            idx = LuaAPI.lua_absindex(L, idx);
            switch (lt)
            {
                case LuaAPI.LUA_TNUMBER:
                    if (t == typeof(object)) return LuaAPI.lua_isinteger(L, idx) != 0 ? (object) LuaAPI.lua_toint64(L, idx) : LuaAPI.lua_tonumber(L, idx);
                    if (t == typeof(string))
                    {
                        LuaAPI.lua_pushvalue(L, idx);
                        var s = LuaAPI.lua_tostring(L, -1);
                        LuaAPI.lua_pop(L, 1);
                        return s;
                    }
                    if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return Convert.ChangeType(LuaAPI.lua_tonumber(L, idx), t);
                    var l = LuaAPI.lua_isinteger(L, idx) != 0 ? LuaAPI.lua_toint64(L, idx) : (long) LuaAPI.lua_tonumber(L, idx);
                    return t.IsEnum ? Enum.ToObject(t, l) : Convert.ChangeType(l, t);
                case LuaAPI.LUA_TSTRING:
                    if (t == typeof(byte[])) return LuaAPI.lua_tobytes(L, idx);
                    var str = LuaAPI.lua_tostring(L, idx);
                    return t == typeof(string) || t == typeof(object) ? str : Convert.ChangeType(str, t, System.Globalization.CultureInfo.InvariantCulture);
                case LuaAPI.LUA_TBOOLEAN:
                    return LuaAPI.lua_toboolean(L, idx);
                case LuaAPI.LUA_TTABLE:
                    return tableTo(L, idx, t);
                case LuaAPI.LUA_TFUNCTION:
                    if (t.IsAssignableFrom(typeof(LuaFunction))) return new LuaFunction(reference(L, idx), luaEnv);
                    return toDelegate(L, idx, t);
                case LuaAPI.LUA_TUSERDATA:
                    var o = ToObj(L, idx);
                    return o is TypeRef r && t == typeof(Type) ? r.type : o;
                case LuaAPI.LUA_TLIGHTUSERDATA:
                    return LuaAPI.lua_touserdata(L, idx);
                default:
                    return null;
            }
        }

        private static int reference(IntPtr L, int idx)
        {
            LuaAPI.lua_pushvalue(L, idx);
            return LuaAPI.luaL_ref(L);
        }

        private object tableTo(IntPtr L, int idx, Type t)
        {
            if (t.IsAssignableFrom(typeof(LuaTable))) return new LuaTable(reference(L, idx), luaEnv);
            if (t.IsArray)
            {
                var e = t.GetElementType();
                var a = Array.CreateInstance(e, (int) LuaAPI.lua_rawlen(L, idx));
                for (int i = 0; i < a.Length; i++)
                {
                    LuaAPI.lua_rawgeti(L, idx, i + 1);
                    a.SetValue(GetObject(L, -1, e), i);
                    LuaAPI.lua_pop(L, 1);
                }
                return a;
            }
            if (t.IsInterface) return bridge(t).Invoke(null, new object[] { reference(L, idx), luaEnv });
            // A plain class or struct: public fields and settable properties are read by name.
            var o = Activator.CreateInstance(t);
            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (field(L, idx, f.Name)) f.SetValue(o, pop(L, f.FieldType));
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanWrite && p.GetIndexParameters().Length == 0 && field(L, idx, p.Name)) p.SetValue(o, pop(L, p.PropertyType));
            return o;
        }

        private static bool field(IntPtr L, int idx, string name)
        {
            LuaAPI.lua_pushstring(L, name);
            if (LuaAPI.lua_rawget(L, idx) > LuaAPI.LUA_TNIL) return true;
            LuaAPI.lua_pop(L, 1);
            return false;
        }

        private object pop(IntPtr L, Type t)
        {
            var v = GetObject(L, -1, t);
            LuaAPI.lua_pop(L, 1);
            return v;
        }

        // Interfaces are served by the generated bridge classes (LuaBase subclasses with a static __Create).
        private MethodInfo bridge(Type t)
        {
            if (bridges.TryGetValue(t, out var m)) return m;
            foreach (var a in assemblies)
            {
                Type[] all;
                try
                {
                    all = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    all = e.Types.Where(x => x != null).ToArray();
                }
                // The bridge of the interface itself before one of a derived interface (IPlotPanel, IPlotSpeakPanel).
                var b = all.Where(x => t.IsAssignableFrom(x) && typeof(LuaBase).IsAssignableFrom(x)).OrderBy(x => x.GetInterfaces().Length).FirstOrDefault();
                if (b != null && (m = b.GetMethod("__Create", BindingFlags.Public | BindingFlags.Static)) != null) break;
            }
            if (m == null) throw new InvalidCastException("no bridge for " + t);
            return bridges[t] = m;
        }

        // One delegate per Lua function and delegate type while it lives, so a Cast made twice removes what
        // the first added.
        private Delegate toDelegate(IntPtr L, int idx, Type t)
        {
            var key = (LuaAPI.lua_topointer(L, idx), t);
            if (delegates.TryGetValue(key, out var w) && w.TryGetTarget(out var d)) return d;
            var f = new LuaFunction(reference(L, idx), luaEnv);
            var invoke = t.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression body = Expression.Call(Expression.Constant(f), s_invoke,
                Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))), Expression.Constant(invoke.ReturnType));
            if (invoke.ReturnType != typeof(void)) body = Expression.Convert(body, invoke.ReturnType);
            d = Expression.Lambda(t, body, ps).Compile();
            delegates[key] = new WeakReference<Delegate>(d);
            return d;
        }
    }
}
