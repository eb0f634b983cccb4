/*
 * Extension methods build tweens that write a RectTransform's anchoredPosition each step: a shake
 * around the current spot, straight moves, and path following. Each starts from a pooled tween
 * with a default one-second duration. It captures the transform in a local function that applies
 * the tweened value. Callers then chain further settings on the returned tween.
 */
using pure.utils.tween;
using pure.utils.tween.calc;
using UnityEngine;
using XLua;

namespace pure.utils.tween.extension
{
    [LuaCallCSharp]
    public static class TweenRectTransformExtentions
    {
        public static TweenShake ShakePosition(this RectTransform transform)
        {
            void Do(Vector3 o)
            {
                transform.anchoredPosition = o;
            }

            // Shakes around the anchored position read now, with magnitude 0.1 and speed 10 as
            // starting defaults.
            return TweenShake.Obtain()
                .SetStartValue(transform.anchoredPosition)
                .SetMagnitude(0.1f)
                .SetDuration(1.0f)
                .SetSpeed(10.0f)
                .OnExcute(Do);
        }

        /// <summary>
        /// Only the start is overridden, so the move ends at the position held when this was
        /// called.
        /// </summary>
        public static TweenLite<Vector2> TweenMoveFrom(this RectTransform transform, Vector2 startPosition)
        {
            return transform.TweenPosition().SetStartValue(startPosition);
        }

        /// <summary>
        /// The start is the position at call time, not when the tween begins playing.
        /// </summary>
        public static TweenLite<Vector2> TweenMoveTo(this RectTransform transform, Vector2 endPosition)
        {
            return transform.TweenPosition().SetEndValue(endPosition);
        }

        public static TweenLite<Vector2> TweenPosition(this RectTransform transform)
        {
            // Captured once here, so both ends match the current spot until one is changed.
            var pos = transform.anchoredPosition;
            void Do(Vector2 o)
            {
                transform.anchoredPosition = o;
            }

            return TweenLite<Vector2>.Obtain()
                .SetStartValue(pos)
                .SetEndValue(pos)
                .SetDuration(1.0f)
                .OnExecute(Do);
        }

        public static TweenLite<Vector3> TweenPath(this RectTransform transform, Vector3[] path)
        {
            // Defaults to straight line segments with no rotation updates.
            return transform.TweenPath(path, EasePathType.LINE);
        }

        public static TweenLite<Vector3> TweenPath(this RectTransform transform, Vector3[] path, EasePathType pathType)
        {
            return transform.TweenPath(path, pathType, false);
        }

        public static TweenLite<Vector3> TweenPath(this RectTransform transform, Vector3[] path, EasePathType pathType, bool updateRotation)
        {
            // A fresh PathInterpolator per call replaces the factory default for Vector3, carrying
            // the waypoints and curve type.
            var pathInterpolate = new PathInterpolator()
            {
                waypoints = path,
                pathType = pathType,
            };
            void Do(Vector3 o)
            {
                // anchoredPosition is a Vector2, so the z of o is dropped on assignment, and the
                // old value read back has z=0.
                Vector3 oldTransform = transform.anchoredPosition;
                transform.anchoredPosition = o;
                if (updateRotation)
                {
                    // Turns the transform to face the step just taken, measured from the previous
                    // anchored position to the new point.
                    transform.rotation = Quaternion.LookRotation(o - oldTransform);
                }
            }

            return TweenLite<Vector3>.Obtain()
                .SetInterpolator(pathInterpolate)
                .SetStartValue(path[0])
                .SetEndValue(path[path.Length - 1])
                .SetDuration(1.0f)
                .OnExecute(Do);
        }
    }
}
