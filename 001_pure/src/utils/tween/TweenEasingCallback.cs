/*
 * Easing function delegate mapping a time value to a float.
 */
namespace pure.utils.tween {
    public delegate float TweenEasingCallback(float time);
}
