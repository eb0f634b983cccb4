/*
 * Input vocabulary: touch event kinds, where a touch landed, a per-touch info struct, and flag
 * enums for button status, IO actions and mouse buttons.
 */
using System;
using pure.lua;
using UnityEngine;
using XLua;

namespace pure.utils.input
{
    public enum TouchEventType {
        Nothing,
        Push,
        Drag,
        Press,
        Release,
        Click,
        Over,
        Out
    }

    public enum TouchOver {
        Scene,
        Mediator
    }

    /// <summary>
    /// Carries the screen position and its per-event delta, a world position, separate touchId and
    /// fingerId fields, and a TouchPhase.
    /// </summary>
    public struct TouchInfo
    {
        public TouchEventType type;
        public Vector2 screen;
        public Vector2 screenDelta;
        public Vector3 world;
        public int     touchId;
        public int     fingerId;
        public TouchPhase phase;
        public TouchOver over;
    }

    /// <summary>
    /// Bit flags, so Press | Click is 5.
    /// </summary>
    [LuaCallCSharp, GCOptimize]
    [LuaNameSpace]
    [Flags]
    public enum ButtonStatus
    {
        Press = 1,
        Release = 2,
        Click = 4
    }

    /// <summary>
    /// Bit flags, so Down | Hold is 0x05. None is 0, so no flag test ever matches it.
    /// </summary>
    [LuaNameSpace]
    [Flags]
    public enum IOAction
    {
        None = 0x00,
        Down = 0x01,
        Up = 0x02,
        Hold = 0x04,
        Click = 0x08
    }

    [LuaNameSpace]
    public enum MouseKey
    {
        Left,
        Right,
        Middle
    }

    /// <summary>
    /// Each bit comes from MouseKey's order: Left 1, Right 2, Middle 4. Reordering MouseKey changes
    /// these values.
    /// </summary>
    [Flags]
    public enum Mouse
    {
        Left = 1 << (int)MouseKey.Left,
        Right = 1 << (int)MouseKey.Right,
        Middle = 1 << (int)MouseKey.Middle
    }
}
