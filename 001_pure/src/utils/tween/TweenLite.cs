/*
 * Moves a value of T from start to end over time. Play arms the tween, and each Update then waits
 * out the delay before moving progress from 0 to 1 by frame time. Each step eases the progress and
 * hands the interpolated value to the callback, then the tween loops or finishes. Obtain and
 * Release recycle instances through a small static pool, and Reset clears the values, callback and
 * interpolator so a reused tween starts blank.
 */
using pure.utils.memory;
using pure.utils.tween.calc;
using UnityEngine;

namespace pure.utils.tween
{
    /// <summary>
    /// Pooled tween between two values of T, interpolated by the InterpolatorFactory default for T
    /// unless SetInterpolator gives another. Every step hands the value to the OnExecute callback.
    /// </summary>
    public class TweenLite<T> : TweenCore, IRecycle, IPoolableTween
    {
        /// <summary>
        /// Keeps at most 10 released tweens; Obtain makes a new one when none are left.
        /// </summary>
        private static CachePool<TweenLite<T>> pool = new CachePool<TweenLite<T>>(10, 10);

        public T startValue;
        public T endValue;
        public TweenAssignmentCallback<T> excute;
        private Interpolator<T> _interpolator;
        /// <summary>
        /// Laps finished since Play; compared with loopCount.
        /// </summary>
        private int _loops;
        /// <summary>
        /// True on the return half of a PingPong lap, where progress runs 1 to 0.
        /// </summary>
        private bool _backward;

        public TweenLite()
        {
            ease = TweenEasingFunctions.Linear;
        }

        public static TweenLite<T> Obtain()
        {
            return pool.Get();
        }

        public void Release()
        {
            // Stops first so the tween no longer updates, then clears it before another Obtain can
            // hand it out.
            Stop();
            Reset();
            pool.Back(this);
        }

        public override void Reset()
        {
            base.Reset();
            startValue = default(T);
            endValue = default(T);
            excute = null;
            _interpolator = null;
        }

        public override TweenLite<T> Play()
        {
            // Every Play starts on the first lap, moving forward.
            _loops = 0;
            _backward = false;
            base.Play();
            return this;
        }

        public override void Update()
        {
            if (state == TweenState.STARTED)
            {
                // startTime is the moment of Play here, so nothing is sent until delay seconds
                // have passed.
                if (GetCurrentTime() < startTime + delay)
                    return;
                // The delay is over: progress counts from here.
                startTime = GetCurrentTime();
                currentTime = 0;
                state = TweenState.PLAYING;
            }

            if (state != TweenState.PLAYING)
                return;

            // currentTime is progress from 0 to 1: duration 2 with frames of 0.5 s adds 0.25 per
            // Update, so four calls finish, and a duration of 0 or less finishes in one.
            currentTime = Mathf.MoveTowards(currentTime, 1, duration > 0 ? GetDeltaTime() / duration : 1);
            var t = _backward ? 1 - currentTime : currentTime;
            t = easeType == EaseType.Curve ? EaseByCurve(t) : ease(t);
            // Built once from the factory and kept until Reset, unless SetInterpolator supplied
            // one.
            var interpolator = _interpolator ?? (_interpolator = InterpolatorFactory.Get<T>());
            // With endIsOffset, endValue is added to startValue, so the tween moves by that
            // amount.
            var end = endIsOffset ? interpolator.Add(startValue, endValue) : endValue;
            excute?.Invoke(interpolator.Interpolate(startValue, end, t));

            // The final value is sent before this check, so the callback always sees the end
            // value.
            if (currentTime < 1)
                return;
            // A loop count of 0 or less repeats for ever; PingPong turns round on every lap.
            if (loopType != TweenWrapMode.None && (loopCount <= 0 || ++_loops < loopCount))
            {
                // With loopCount 3, the first two laps raise _loops to 1 and 2 and repeat, and the
                // third reaches 3 and finishes, so there are loopCount laps in all.
                if (loopType == TweenWrapMode.PingPong)
                    _backward = !_backward;
                currentTime = 0;
                startTime = GetCurrentTime();
                tweenLoopComplete?.Invoke(this);
                return;
            }

            // Completion runs before Release, so its callbacks still see the values that Reset
            // would clear.
            Stop();
            TriggerComplete();
            if (autoCleanUp)
                Release();
        }

        public TweenLite<T> SetStartValue(T value)
        {
            startValue = value;
            return this;
        }

        public TweenLite<T> SetEndValue(T value)
        {
            endValue = value;
            return this;
        }

        public TweenLite<T> SetInterpolator(Interpolator<T> value)
        {
            _interpolator = value;
            return this;
        }

        public TweenLite<T> OnExecute(TweenAssignmentCallback<T> fn)
        {
            excute = fn;
            return this;
        }

        /// <summary>
        /// Hides the base OnComplete only so that chained calls keep the TweenLite&lt;T&gt; type.
        /// </summary>
        public new TweenLite<T> OnComplete(TweenCallback fn)
        {
            base.OnComplete(fn);
            return this;
        }

        public override TweenLite<T> SetDuration(float t)
        {
            base.SetDuration(t);
            return this;
        }

        public override TweenLite<T> SetEaseType(EaseType t)
        {
            base.SetEaseType(t);
            return this;
        }

        public override TweenLite<T> SetLoopType(TweenWrapMode lt)
        {
            base.SetLoopType(lt);
            return this;
        }
    }
}
