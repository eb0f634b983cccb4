/*
 * Enum for running grouped tweens sequentially or concurrently.
 */
using XLua;

namespace pure.utils.tween
{
    [GCOptimize][LuaCallCSharp]
    public enum TweenGroupMode {
        Sequential,
        Concurrent
    }
}
