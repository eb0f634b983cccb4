/*
 * Target driven by a float percentage. It reports a duration, whether it ignores time scale, and
 * whether its target is valid.
 */
using pure.utils.tween;
using UnityEngine;

namespace pure.ui
{
    public interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }

        float duration { get; }

        bool ValidTarget();
    }
}
