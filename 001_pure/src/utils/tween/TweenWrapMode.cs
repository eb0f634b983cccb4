/*
 * Enum for tween wrapping: none, loop or ping-pong.
 */
using pure.lua;
using XLua;

namespace pure.utils.tween
{
    [LuaNameSpace]
    public enum TweenWrapMode
    {
        None,
        Loop,
        PingPong
    }
}
