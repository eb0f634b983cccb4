/*
 * Lua-exposed enum of mouse press, release and click events.
 */
using pure.lua;

namespace pure.ui
{
    [LuaNameSpace]
    public enum MouseEventType
    {
        Press,
        Release,
        Click
    }
}
