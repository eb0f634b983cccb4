/*
 * Lua-exposed tween states: stopped, paused, playing and started.
 */
using pure.lua;
using XLua;

namespace pure.utils.tween {
    [GCOptimize][LuaCallCSharp][LuaNameSpace]
    public enum TweenState {
        STOPPED,
        PAUSED,
        PLAYING,
        STARTED
    }
}
