/*
 * Lua-exposed enum for playing a tween forward or in reverse.
 */
using pure.lua;
using XLua;

namespace pure.utils.tween {
    [LuaCallCSharp][LuaNameSpace]
    public enum TweenDirection {
        FORWARD,
        REVERSE
    }
}
