/*
 * Lua-exposed enum of movie loop and completion events.
 */
using pure.lua;
using XLua;

namespace pure.ui
{
    [LuaCallCSharp] [LuaNameSpace] [GCOptimize]
    public enum MovieEvent {
        Loop,
        Complete
    }
}
