/*
 * Lua-exposed flag enum of tweenable UI properties, each a distinct bit so they combine; for
 * example, X | Alpha is 1 + 32 = 33.
 */
using System;
using pure.lua;
using pure.utils.tween;
using UnityEngine;
using XLua;

namespace pure.ui
{
    [LuaCallCSharp, GCOptimize]
    [LuaNameSpace]
    [Flags]
    public enum UITweenParameter
    {
        X      = 1,
        Y      = 2,
        ScaleX = 4,
        ScaleY = 8,
        RotateZ= 16,
        Alpha  = 32, 
        Color  = 64,
    }

}
