/*
 * Tween delegates: a sender callback that Lua functions can implement, a value supplier, and a
 * value assignment callback.
 */
using pure.stateMachine.machine;
using XLua;

namespace pure.utils.tween {
    [CSharpCallLua]
    public delegate void TweenCallback(TweenCore sender);

    public delegate T TweenSycnCallback<T>();
    
    public delegate void TweenAssignmentCallback<T>(T currentValue);
}
