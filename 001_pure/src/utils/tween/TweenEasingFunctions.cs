/*
 * Easing curves that map tween progress t from 0..1 to an eased value, with 0 going to 0 and 1
 * going to 1. Back and Spring can move outside that range, and Bounce reaches 1 several times on
 * the way. GetFunction looks up a curve by EaseType through a fixed array. The private Pow
 * multiplies t by itself n times for the integer powers.
 */
using UnityEngine;

namespace pure.utils.tween
{
    public static class TweenEasingFunctions
    {
        /// <summary>
        /// Sets how far the Back eases overshoot; BackEaseIn(0.5) = 0.25·(2.70158·0.5 − 1.70158) ≈
        /// −0.088 dips below zero.
        /// </summary>
        private const float BACK = 1.70158f;

        /// <summary>
        /// There are 28 entries, with Linear both first and last; reordering them changes which
        /// curve each EaseType value gets.
        /// </summary>
        private static readonly TweenEasingCallback[] s_functions =
        {
            Linear, Bounce, BackEaseIn, BackEaseOut, BackEaseInOut, CircEaseIn, CircEaseOut, CircEaseInOut,
            CubicEaseIn, CubicEaseOut, CubicEaseInOut, ExpoEaseIn, ExpoEaseOut, ExpoEaseInOut,
            QuadEaseIn, QuadEaseOut, QuadEaseInOut, QuartEaseIn, QuartEaseOut, QuartEaseInOut,
            QuintEaseIn, QuintEaseOut, QuintEaseInOut, SineEaseIn, SineEaseOut, SineEaseInOut, Spring, Linear
        };

        // Indexed by the EaseType ordinal; Curve and values outside the enum get Linear.
        public static TweenEasingCallback GetFunction(EaseType type)
        {
            var i = (int)type;
            return i >= 0 && i < s_functions.Length ? s_functions[i] : Linear;
        }

        public static float Linear(float t) { return t; }

        public static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            // Four parabola pieces with n = d², so the first one reaches exactly 1 at t = 1/d.
            if (t < 1 / d) return n * t * t;
            // (t -= x) runs before the second t is read, so this is n·t'² with t' = t − x; each
            // piece bottoms out at 0.75, 0.9375 and then 0.984375.
            if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            // At t=1 this gives 7.5625·(0.125/2.75)² + 0.984375 = 0.015625 + 0.984375 = 1.
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }

        public static float BackEaseIn(float t) { return t * t * ((BACK + 1) * t - BACK); }
        public static float BackEaseOut(float t) { t -= 1; return t * t * ((BACK + 1) * t + BACK) + 1; }

        public static float BackEaseInOut(float t)
        {
            // A larger overshoot, applied in each half of the in-out curve.
            const float s = BACK * 1.525f;
            t *= 2;
            if (t < 1) return 0.5f * t * t * ((s + 1) * t - s);
            t -= 2;
            return 0.5f * (t * t * ((s + 1) * t + s) + 2);
        }

        public static float CircEaseIn(float t) { return 1 - Mathf.Sqrt(1 - t * t); }
        public static float CircEaseOut(float t) { t -= 1; return Mathf.Sqrt(1 - t * t); }

        public static float CircEaseInOut(float t)
        {
            t *= 2;
            if (t < 1) return 0.5f * (1 - Mathf.Sqrt(1 - t * t));
            t -= 2;
            return 0.5f * (Mathf.Sqrt(1 - t * t) + 1);
        }

        public static float CubicEaseIn(float t) { return t * t * t; }
        public static float CubicEaseOut(float t) { t -= 1; return t * t * t + 1; }
        /// <summary>
        /// Both branches give 0.5 at t=0.5, so the curve has no jump.
        /// </summary>
        public static float CubicEaseInOut(float t) { return t < 0.5f ? 4 * t * t * t : 1 - 4 * Pow(1 - t, 3); }

        /// <summary>
        /// The formula would give 2^-10 at t=0, so the guard makes the start exactly 0.
        /// </summary>
        public static float ExpoEaseIn(float t) { return t <= 0 ? 0 : Mathf.Pow(2, 10 * (t - 1)); }
        /// <summary>
        /// Likewise 1 − 2^-10 at t=1; the guard makes the end exactly 1.
        /// </summary>
        public static float ExpoEaseOut(float t) { return t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t); }

        public static float ExpoEaseInOut(float t)
        {
            // Pins both ends exactly; between them the two halves each give 0.5 at t=0.5.
            if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
            return t < 0.5f ? 0.5f * Mathf.Pow(2, 20 * t - 10) : 1 - 0.5f * Mathf.Pow(2, 10 - 20 * t);
        }

        public static float QuadEaseIn(float t) { return t * t; }
        /// <summary>
        /// Same as 1 − (1−t)²: slope 2 at the start and 0 at the end.
        /// </summary>
        public static float QuadEaseOut(float t) { return t * (2 - t); }
        public static float QuadEaseInOut(float t) { return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t); }

        public static float QuartEaseIn(float t) { return Pow(t, 4); }
        public static float QuartEaseOut(float t) { return 1 - Pow(1 - t, 4); }
        public static float QuartEaseInOut(float t) { return t < 0.5f ? 8 * Pow(t, 4) : 1 - 8 * Pow(1 - t, 4); }

        public static float QuintEaseIn(float t) { return Pow(t, 5); }
        public static float QuintEaseOut(float t) { return 1 - Pow(1 - t, 5); }
        public static float QuintEaseInOut(float t) { return t < 0.5f ? 16 * Pow(t, 5) : 1 - 16 * Pow(1 - t, 5); }

        public static float SineEaseIn(float t) { return 1 - Mathf.Cos(t * Mathf.PI * 0.5f); }
        public static float SineEaseOut(float t) { return Mathf.Sin(t * Mathf.PI * 0.5f); }
        /// <summary>
        /// Half a cosine period, so the curve is 0.5 at t=0.5 and flat at both ends.
        /// </summary>
        public static float SineEaseInOut(float t) { return 0.5f * (1 - Mathf.Cos(t * Mathf.PI)); }

        // Overshoots and settles on 1 with a damped wobble.
        public static float Spring(float t)
        {
            return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1 - t, 2.2f) + t) * (1 + 1.2f * (1 - t));
        }

        private static float Pow(float t, int n)
        {
            // n of 0 or less returns 1.
            var r = 1f;
            while (n-- > 0) r *= t;
            return r;
        }
    }
}
