/*
 * Forwards Unity lifecycle events and named calls to a Lua table. The table named by luaName is
 * fetched once the Lua manager is ready. Call looks up an inspector-configured action by name,
 * finds the Lua function of the same name in the table, and invokes it with the table, this
 * component and the action's arguments. A lifecycle function runs only if an action with its name
 * is configured.
 */
using System;
using pure.lua;
using pure.refactor;
using pure.utils.task;
using UnityEngine;
using XLua;

namespace game.mono.mono
{
    public abstract class LuaMono_Dll : MonoBehaviour
    {
        public enum ArgumentType
        {
            String,
            Number,
            GameObject,
            Component
        }

        [Serializable]
        public class LuaArgument
        {
            /// <summary>
            /// Boxes the field selected by type; a number comes out as a double.
            /// </summary>
            internal object value
            {
                get
                {
                    switch (type)
                    {
                        case ArgumentType.String:
                            return this.strVal;
                        case ArgumentType.Number:
                            return this.numVal;
                        case ArgumentType.GameObject:
                            return this.goVal;
                        case ArgumentType.Component:
                            return this.compVal;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            public ArgumentType type;
            public string strVal;
            public double numVal;
            public GameObject goVal;
            public Component compVal;

            /// <summary>
            /// Calls with a single typed argument, used when an action has exactly one.
            /// </summary>
            internal void do_call(LuaTable self, LuaMono_Dll mono, LuaFunction func)
            {
                switch (type)
                {
                    case ArgumentType.String:
                        func.Action(self, mono, this.strVal);
                        return;
                    case ArgumentType.Number:
                        func.Action(self, mono, this.numVal);
                        return;
                    case ArgumentType.GameObject:
                        func.Action(self, mono, this.goVal);
                        return;
                    case ArgumentType.Component:
                        func.Action(self, mono, this.compVal);
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        [Serializable]
        public class LuaAction
        {
            public string name;

            public LuaArgument[] arguments;

            /// <summary>
            /// A missing Lua function is skipped. No arguments pass just the table and component;
            /// one argument goes through do_call; two or more are boxed into an object array.
            /// </summary>
            internal void Call(LuaTable self,LuaMono_Dll mono, LuaTable tb)
            {
                if (!tb.TryGet<string, LuaFunction>(name, out var func))
                    return;
                var len = arguments.Length;
                switch (len)
                {
                    case 0:
                        func.Action(self, mono);
                        return;
                    case 1:
                        arguments[0].do_call(self, mono, func);
                        return;
                    default:
                        var objs = new object[arguments.Length];
                        for (int i = 0; i < objs.Length; i++)
                        {
                            objs[i] = arguments[i].value;
                        }

                        func.Action(self, mono, objs);
                        return;
                }
            }
        }

        [Asset("lua")] public string luaName;

        public LuaAction[] actions = new LuaAction[0];


        private LuaTable _lua;
        private bool _inited;

        /// <summary>
        /// Loading is retried on each call until the manager is ready; after that one lookup is
        /// made, and if it finds nothing the component stays without Lua.
        /// </summary>
        private void ensure_lua()
        {
            if (!_inited && LuaManager.inited)
            {
                LuaManager.TryGet(luaName, out _lua);
                _inited = true;
            }
        }

        protected void Start()
        {
            this.Call("start");
        }

        /// <summary>
        /// Awake runs before OnEnable, which runs before Start, so the Lua functions see the same
        /// order.
        /// </summary>
        protected void Awake()
        {
            this.Call("awake");
        }

        protected void OnEnable()
        {
            this.Call("onEnable");
        }

        protected void OnDisable()
        {
            this.Call("onDisable");
        }

        protected void OnDestroy()
        {
            this.Call("onDestroy");
        }

        /// <summary>
        /// Does nothing when no table is loaded or no action has this name.
        /// </summary>
        public void Call(string func)
        {
            this.ensure_lua();
            if (_lua == null) return;
            if (try_get(func, out var act))
                act.Call(this._lua, this, this._lua);
        }

        private bool try_get(string func, out LuaAction act)
        {
            foreach (var action in actions)
            {
                // Names are compared exactly; the first matching action wins.
                if (action.name == func)
                {
                    act = action;
                    return true;
                }
            }

            act = null;
            return false;
        }
    }
}
