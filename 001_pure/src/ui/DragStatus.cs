/*
 * Lua-exposed enums for the stages of a drag and of a drop.
 */
using pure.lua;

namespace pure.ui
{
    [LuaNameSpace]
    public enum DragStatus
    {
        Start,
        Dragging,
        Success,
        Fail
    }

    [LuaNameSpace]
    public enum DropStatus
    {
        DropEnter,
        DropOut,
        Dropped
    }
}
