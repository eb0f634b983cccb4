/*
 * Serves the skill control's value and press events to C# and Lua: GetValue packs slot and slotSet
 * into a two-field Lua struct, and every listener member adds to, removes from or clears one
 * shared (string, bool) event.
 */
using System;
using pure.lua;
using pure.ui;
using pure.utils.events;
using XLua;

namespace game.ui
{
    /// <summary>
    /// The value read back and the press listeners of SkillControl_Dll.
    /// </summary>
    public abstract partial class SkillControl_Dll
    {
        private readonly SimpleEvent<string, bool> _events = new SimpleEvent<string, bool>();

        LuaStruct<int, int> IValueField<LuaStruct<int, int>>.GetValue()
        {
            return new LuaStruct<int, int> {value0 = slot, value1 = slotSet};
        }

        public void AddListener(Action<string, bool> action)
        {
            _events.AddListener(action);
        }

        public void RemoveListener(Action<string, bool> action)
        {
            _events.RemoveListener(action);
        }

        void IEventInvoker.RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        /// <summary>
        /// The Lua function is cast to the same delegate type, so Lua listeners get the same string
        /// and bool as C# ones.
        /// </summary>
        void ILuaEvent.AddListener(LuaFunction call)
        {
            _events.AddListener(call.Cast<Action<string, bool>>());
        }

        void ILuaEvent.RemoveListener(LuaFunction call)
        {
            _events.RemoveListener(call.Cast<Action<string, bool>>());
        }
    }
}
