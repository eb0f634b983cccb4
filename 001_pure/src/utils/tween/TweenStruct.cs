/*
 * Samples a tween at clock times the caller supplies: the fluent setters store the settings, Play
 * marks the start time, and each Update turns elapsed time into a lap index and a fraction, eases
 * it and interpolates between start and end. Elapsed time is saved only by Update, so Resume
 * continues from the last sampled point rather than from the moment Pause was called.
 */
using System;
using pure.utils.tween.calc;

namespace pure.utils.tween
{
    /// <summary>
    /// Tween between two values of T driven by the caller's clock: Play and Resume take the
    /// current time, Update(now) returns the value at that time and stops after the last lap.
    /// </summary>
    public class TweenStruct<T>
    {
        private T _start;
        private T _end;
        private T _value;
        private float _duration;
        private TweenEasingCallback _ease = TweenEasingFunctions.Linear;
        private int _loopCount;
        private TweenWrapMode _loopType;
        private Interpolator<T> _interpolator;
        private double _startTime;
        /// <summary>
        /// Written by Update and zeroed by Play and Reset; Pause does not refresh it.
        /// </summary>
        private double _elapsed;

        public TweenState state { get; private set; } = TweenState.STOPPED;

        public TweenStruct<T> SetStartValue(T value)
        {
            _start = value;
            return this;
        }

        public TweenStruct<T> SetEndValue(T value)
        {
            _end = value;
            return this;
        }

        public TweenStruct<T> SetDuration(float value)
        {
            _duration = value;
            return this;
        }

        public TweenStruct<T> SetEaseType(EaseType value)
        {
            _ease = TweenEasingFunctions.GetFunction(value);
            return this;
        }

        public TweenStruct<T> SetLoopCount(int value)
        {
            _loopCount = value;
            return this;
        }

        public TweenStruct<T> SetLoopType(TweenWrapMode value)
        {
            _loopType = value;
            return this;
        }

        public TweenStruct<T> SetInterpolator(Interpolator<T> value)
        {
            _interpolator = value;
            return this;
        }

        public TweenStruct<T> Play(double now)
        {
            _startTime = now;
            _elapsed = 0;
            _value = _start;
            state = TweenState.PLAYING;
            return this;
        }

        public void Pause()
        {
            if (state == TweenState.PLAYING)
                state = TweenState.PAUSED;
        }

        public void Resume(double now)
        {
            if (state != TweenState.PAUSED) return;
            _startTime = now - _elapsed;
            state = TweenState.PLAYING;
        }

        /// <summary>
        /// A wrap mode other than None plays max(1, loop count) laps; PingPong runs odd laps
        /// backward. While not playing the last value is returned.
        /// </summary>
        public T Update(double now)
        {
            if (state != TweenState.PLAYING)
                return _value;
            _elapsed = now - _startTime;
            // PingPong with loop count 3 plays 3 laps; None plays 1 lap whatever the count, and a
            // count of 0 or less still plays 1.
            int total = _loopType == TweenWrapMode.None ? 1 : Math.Max(1, _loopCount);
            // A duration of 0 or less jumps straight to the end, so the first Update stops the
            // tween.
            double p = _duration > 0 ? _elapsed / _duration : total;
            if (p >= total)
            {
                p = total;
                state = TweenState.STOPPED;
            }

            // Min keeps the last lap at total-1 when p equals total, so the end value is t 1 of
            // that lap. Duration 2, 3 laps: elapsed 3 gives lap 1, t 0.5; elapsed 7 gives lap 2, t
            // 1.
            int lap = Math.Min((int) p, total - 1);
            float t = (float) (p - lap);
            if (_loopType == TweenWrapMode.PingPong && (lap & 1) == 1)
                t = 1 - t;
            // Fetched from InterpolatorFactory on the first Update when none was set, then cached
            // until Reset.
            var interpolator = _interpolator ?? (_interpolator = InterpolatorFactory.Get<T>());
            _value = interpolator.Interpolate(_start, _end, _ease(t));
            return _value;
        }

        public void Reset()
        {
            state = TweenState.STOPPED;
            _start = _end = _value = default(T);
            _duration = 0;
            _ease = TweenEasingFunctions.Linear;
            _loopCount = 0;
            _loopType = TweenWrapMode.None;
            _interpolator = null;
            _elapsed = 0;
        }
    }
}
