/*
 * Lua-exposed flag enum of tweenable position, scale, rotation and alpha channels. None is 0, and
 * combinations add; for example, X | Y | Z is 7.
 */
using System;
using pure.lua;
using XLua;

namespace pure.utils.tween {
    [LuaCallCSharp, GCOptimize][LuaNameSpace]
    [Flags]
    public enum TweenParamater {
        None = 0,
        X  = 1,
        Y  = 2,
        Z  = 4,
        ScaleX  = 8,
        ScaleY  = 16,
        ScaleZ  = 32,
        RotateX = 64,
        RotateY = 128,
        RotateZ = 256,
        Alpha   = 512, 
    }
    
}
