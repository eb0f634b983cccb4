/*
 * Owns the single XLua environment and its lifecycle, and exposes lookup helpers for Lua modules.
 * The expected order is Init, then LoadFile, then Start. Init builds the env once, installing the
 * logger, the custom loader and a cached require wrapper. LoadFile hands the Lua meta asset to
 * LuaBufferCollection. Start requires xserver and Main, runs Main.main, enters the runners and
 * starts the ticker. Reload disposes everything through clean_old and then rebuilds the env and
 * reloads files, but it does not rerun Start. Most helpers go through try_require, so they yield
 * default until an env exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pure.assetdb;
using pure.net;
using pure.utils.debug;
using pure.utils.fileTools;
using UnityEngine;
using XLua;

namespace pure.lua
{
    public static class LuaManager
    {
        /// <summary>
        /// Defaults to an empty buffer, so Start's runner loop does nothing when no runners were
        /// assigned; outside code can set this but not read it.
        /// </summary>
        public static ILuaRunner[] runners { private get; set; } = database.ZeroBuffer<ILuaRunner>.Buffer;


        /// <summary>
        /// Written into xserver.mode as an int during call_start, before Main is required.
        /// </summary>
        public static ServerMode serverMode;
        
        public static LuaEnv luaState { get; private set; }
        public const string EXT = ".lua";
        
        /// <summary>
        /// Taken from Main.onLevelWasLoaded in call_start; clean_old disposes it and sets it to
        /// null.
        /// </summary>
        public static LuaFunction levelLoaded { get; private set; }


        /// <summary>
        /// Becomes true once LoadFile has finished reading; Reload clears it before teardown.
        /// </summary>
        public static bool inited { get; private set; }
        
        /// <summary>
        /// Fires after the LuaEnv is constructed, but before Initialize installs the loader and
        /// before the require wrapper is compiled.
        /// </summary>
        public static Action onLuaEvnCreate;
        public static Action onPreReload;
        public static Action onPostReload;
        public static Action onRestart;
        /// <summary>
        /// Taken from Main.onApplicationQuit and invoked only by Dispose.
        /// </summary>
        private static LuaFunction onApplicationQuit;

        private static LuaTicker s_ticker;
        
        internal static LuaTicker ticker
        {
            get => s_ticker;
            // Assigning the current instance again is a no-op, so it is not disposed and
            // restarted. Any previous ticker is disposed before the new one starts, and assigning
            // null just stops the current one.
            set
            {
                if (s_ticker == value) return;
                if (s_ticker != null) s_ticker.Dispose();
                s_ticker = value;
                if (s_ticker != null)
                    s_ticker.Start();
            }
        }

        
        /// <summary>
        /// Extension method that returns the same env so it can be chained after construction.
        /// </summary>
        public static LuaEnv Initialize(this LuaEnv env)
        {
            add_custom_reader(env);
            return env;
        }
        

        private static void add_custom_reader(LuaEnv env)
        {
            env.unsafeLoader = LuaBufferCollection.UnSafeReader;
        }

        /// <summary>
        /// Lua chunk that returns a one-argument function wrapping require. It is compiled once per
        /// env, so try_require calls through a cached LuaFunction instead of compiling a new string
        /// for each lookup as the Require extension does.
        /// </summary>
        private const string REQUIRE = "\r\nlocal function a (key)\r\n    return require(key) \r\nend \r\nreturn a \r\n";

        private static LuaFunction require_call;

        private static void create_env()
        {
            // The logger is created only once and survives reloads.
            if (StaticLuaCallbacks.logger == null)
                StaticLuaCallbacks.logger = new LuaLogger();
            luaState = new LuaEnv();
            onLuaEvnCreate?.Invoke();
            luaState.Initialize();
            // Bound to this env; clean_old disposes it before the env itself.
            require_call = luaState.DoString<LuaFunction>(REQUIRE);
        }

        public static void Init()
        {
            // Only the first call builds the env; later calls return at once, and Reload is the
            // way to rebuild.
            if (luaState != null) return;
            create_env();
        }

        /// <summary>
        /// Each nested enumerator is drained by yielding null once per inner step, so the caller's
        /// coroutine advances one step per inner step.
        /// </summary>
        public static IEnumerator LoadFile()
        {
            var e = BreakStep.Pause("BeforeReadFile");
            while (e.MoveNext()) yield return null;
            var reader = new LuaReader();
            e = reader.Start();
            while (e.MoveNext()) yield return null;
            inited = true;
            e = BreakStep.Pause("AfterReadFile");
            while (e.MoveNext()) yield return null;
        }

        /// <summary>
        /// xserver must resolve, or this throws after its pause. Its mode is set before Main is
        /// required, so Main's load-time code can read it.
        /// </summary>
        private static IEnumerator call_start()
        {
            IEnumerator e;
            using (var xserver = try_require<LuaTable>("xserver"))
            {
                e = BreakStep.Pause("call xserver");
                while (e.MoveNext()) yield return null;
                if (xserver == null) throw new Exception("xserver.lua lost");
                xserver.Set("mode", (int) serverMode);
            }

            using (var xserver = try_require<LuaTable>("Main"))
            {
                e = BreakStep.Pause("call main");
                while (e.MoveNext()) yield return null;
                // Main must resolve to a table. Its main function is called once and disposed at
                // once, while the two hooks are kept until clean_old.
                levelLoaded = xserver.Get<LuaFunction>("onLevelWasLoaded");
                onApplicationQuit = xserver.Get<LuaFunction>("onApplicationQuit");
                using (var main = xserver.Get<LuaFunction>("main"))
                    main.Action();
                e = BreakStep.Pause("after call main");
                while (e.MoveNext()) yield return null;
            }
        }




        /// <summary>
        /// Appends the assembly to the translator's list only if the same reference is not already
        /// there; does nothing before Init.
        /// </summary>
        public static void Add(System.Reflection.Assembly a)
        {
            if (luaState == null) return;
            var s = luaState.translator.assemblies;
            foreach (var o in s)
            {
                if (o == a)
                {
                    return;
                }
            }

            s.Add(a);
        }

        /// <summary>
        /// Forwards only while a ticker exists, that is, after Start and before clean_old or
        /// Reload.
        /// </summary>
        public static void Tick(double now)
        {
            if (s_ticker != null)
                s_ticker.Tick(now);
        }

        public static void GC()
        {
            if (luaState != null)
                luaState.FullGc();
        }

        /// <summary>
        /// Lua main runs first, then each runner's Enter, then the ticker assignment, which calls
        /// LuaTicker.Start and so requires GameTicker.
        /// </summary>
        public static IEnumerator Start()
        {
            var e = call_start();
            while (e.MoveNext()) yield return null;
            foreach (var runner in runners)
            {
                runner.Enter();
            }

            ticker = new LuaTicker();
        }

        /// <summary>
        /// The ticker and all cached functions are disposed before the env, because they hold
        /// references into it.
        /// </summary>
        private static void clean_old()
        {
            if (s_ticker != null)
            {
                s_ticker.Dispose();
                s_ticker = null;
            }

            foreach (var b in s_bridges)
            {
                b.Dispose();
            }

            s_bridges.Clear();
            levelLoaded?.Dispose();
            onApplicationQuit?.Dispose();
            require_call?.Dispose();
            levelLoaded = null;
            require_call = null;
            onApplicationQuit = null;
            if (luaState != null)
            {
                luaState.Dispose();
                luaState = null;
            }
        }


        /// <summary>
        /// Clears LuaBufferCollection after the new env exists and before LoadFile sets the meta
        /// again. Start is not called, so Main, the runners and the ticker are not restored by
        /// this.
        /// </summary>
        public static IEnumerator Reload()
        {
            onPreReload?.Invoke();
            inited = false;
            clean_old();
            var e = BreakStep.Pause("Before create_env");
            while (e.MoveNext()) yield return null;
            create_env();
            LuaBufferCollection.Clear();
            e = LoadFile();
            while (e.MoveNext()) yield return null;

            inited = true;
            onPostReload?.Invoke();
        }




        /// <summary>
        /// Returns default when there is no env yet or when the key is null or empty; keys ending
        /// in .lua are first reduced by GetLuaKey.
        /// </summary>
        private static T try_require<T>(string key)
        {
            if (require_call == null) return default;
            if (string.IsNullOrEmpty(key)) return default;
            if (key.EndsWith(EXT)) key = GetLuaKey(key);
            return require_call.Func<string, T>(key);
        }

        public static T Require<T>(string key)
        {
            return try_require<T>(key);
        }

        /// <summary>
        /// Compiles a fresh chunk on every call, with the key interpolated inside single quotes,
        /// and runs it on the given env rather than the managed one.
        /// </summary>
        public static T Require<T>(this LuaEnv env, string key, string chunk = "chunk")
        {
            if (key.EndsWith(EXT)) key = GetLuaKey(key);
            return env.DoString<T>($"return require('{key}')", chunk);
        }

        /// <summary>
        /// True only when require produced a non-null table; the caller owns the table and must
        /// dispose it.
        /// </summary>
        public static bool TryGet(string key, out LuaTable lua)
        {
            lua = try_require<LuaTable>(key);
            return lua != null;
        }

        /// <summary>
        /// The module table is disposed as soon as the function is fetched. A missing module is
        /// ignored silently, while a missing function is logged.
        /// </summary>
        public static void Call(string lua, string funcName)
        {
            if (TryGet(lua, out var t))
            {
                var f = t.Get<LuaFunction>(funcName);
                t.Dispose();
                if (f != null)
                {
                    f.Action();
                    f.Dispose();
                    return;
                }

                GlobalLogger.Error($"{lua}.{funcName} lost");
            }
        }

        public static void Call<T>(string lua, string funcName, T arg)
        {
            if (TryGet(lua, out var t))
            {
                var f = t.Get<LuaFunction>(funcName);
                t.Dispose();
                if (f != null)
                {
                    f.Action(arg);
                    f.Dispose();
                    return;
                }

                GlobalLogger.Error($"{lua}.{funcName} lost");
            }
        }

        /// <summary>
        /// A true result means only that the module resolved; value is whatever Get returns for
        /// param, even if that field is absent.
        /// </summary>
        public static bool TryGetValue<T>(string lua, string param, out T value)
        {
            if (string.IsNullOrEmpty(lua) || string.IsNullOrEmpty(param))
            {
                value = default;
                return false;
            }

            if (!TryGet(lua, out var t))
            {
                value = default;
                return false;
            }

            value = t.Get<T>(param);
            t.Dispose();
            return true;
        }

        /// <summary>
        /// A name ending in .lua is reduced by FileTools.GetFileName, any other name is returned
        /// unchanged, and null or empty becomes an empty string.
        /// </summary>
        public static string GetLuaKey(string file)
        {
            if (string.IsNullOrEmpty(file)) return string.Empty;
            return file.EndsWith(EXT) ? FileTools.GetFileName(file) : file;
        }


        
        
        /// <summary>
        /// Holds functions fetched through the one-collection GetBridge overload, so clean_old can
        /// dispose them when the env is torn down.
        /// </summary>
        private static List<LuaFunction> s_bridges = new List<LuaFunction>();

        public static void GetBridge(this LuaTable tb, string name, ref LuaFunction fun)
        {
            GetBridge(tb, name, ref fun, s_bridges);
        }

        /// <summary>
        /// fun is overwritten by the lookup either way, but it is added to the collection only when
        /// the lookup succeeds.
        /// </summary>
        public static void GetBridge(this LuaTable tb, string name, ref LuaFunction fun, ICollection<LuaFunction> to)
        {
            if (tb.TryGet(name, out fun))
            {
                to.Add(fun);
            }
        }

        /// <summary>
        /// Needs Init first, because luaState is null until then.
        /// </summary>
        public static LuaTable NewTable()
        {
            return luaState.NewTable();
        }

        /// <summary>
        /// Returns true when tb has createFunc, giving the result of calling it with no arguments.
        /// Otherwise it returns false with instance set to tb itself, so callers still get a usable
        /// table. A null tb gives null and false.
        /// </summary>
        private static bool try_create_instance(LuaTable tb, out LuaTable instance, string createFunc = "new")
        {
            if (tb == null)
            {
                instance = null;
                return false;
            }

            if (tb.TryGet(createFunc, out LuaFunction call))
            {
                instance = call.Func<LuaTable>();
                call.Dispose();
                return true;
            }

            instance = tb;
            return false;
        }

        /// <summary>
        /// Casts either the newly created instance or, when there is no constructor, the module
        /// table itself; the bool says which one.
        /// </summary>
        private static bool try_cast_intance<T>(LuaTable tb, out T instance, string createFunc = "new")
        {
            if (try_create_instance(tb, out var t, createFunc))
            {
                instance = t.Cast<T>();
                return true;
            }
            instance = tb.Cast<T>();
            return false;
        }

        /// <summary>
        /// Throws when the module is missing. When createFunc is absent, instance is the module
        /// table and the result is false.
        /// </summary>
        public static bool TryCreateInstance(string fileName, out LuaTable instance, string createFunc = "new")
        {
            var luaTable = try_require<LuaTable>(fileName);
            if (luaTable == null) throw new Exception($"{fileName}.lua lost");
            return try_create_instance(luaTable, out instance, createFunc);
        }

        public static bool TryCreateInstance<T>(string fileName, out T instance, string createFunc = "new")
        {
            if (!TryGet(fileName, out var luaTable)) throw new Exception($"{fileName}.lua lost");
            return try_cast_intance(luaTable, out instance, createFunc);
        }

        public static T Cast<T>(string fileName)
        {
            if (!TryGet(fileName, out var luaTable)) throw new Exception($"{fileName}.lua lost");
            return luaTable.Cast<T>();
        }

        

        /// <summary>
        /// For modules whose return value is a function rather than a table.
        /// </summary>
        public static LuaFunction GetFunction(string fileName)
        {
            return Require<LuaFunction>(fileName);
        }

        /// <summary>
        /// Only invokes Main's onApplicationQuit hook; the env is left alive.
        /// </summary>
        public static void Dispose()
        {
            onApplicationQuit?.Action();
        }

        
    }
}
