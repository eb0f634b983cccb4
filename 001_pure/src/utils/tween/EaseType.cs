/*
 * Lua-exposed list of easing curves. Most come as In, Out and InOut triplets per family, and Curve
 * comes last. Values are implicit and sequential, so inserting a case shifts every later number,
 * and a stored integer would then select a different curve.
 */
using pure.lua;
using XLua;

namespace pure.utils.tween {
    [LuaCallCSharp, GCOptimize][LuaNameSpace]
    public enum EaseType {
        Linear,
        Bounce,
        BackEaseIn,
        BackEaseOut,
        BackEaseInOut,
        CircEaseIn,
        CircEaseOut,
        CircEaseInOut,
        CubicEaseIn,
        CubicEaseOut,
        CubicEaseInOut,
        ExpoEaseIn,
        ExpoEaseOut,
        ExpoEaseInOut,
        QuadEaseIn,
        QuadEaseOut,
        QuadEaseInOut,
        QuartEaseIn,
        QuartEaseOut,
        QuartEaseInOut,
        QuintEaseIn,
        QuintEaseOut,
        QuintEaseInOut,
        SineEaseIn,
        SineEaseOut,
        SineEaseInOut,
        Spring,
        Curve
    }
}
