/*
 * Measures frame rate. It counts frames, and once at least two half-second intervals have passed
 * it stores frames per second over the whole intervals into an 8-slot ring. It returns the mean of
 * all 8 slots, with empty slots counting as 0. Example: 60 frames over 1.0 second stores 60; with
 * the other 7 slots still 0 the result is 7.5.
 */
using UnityEngine;

namespace pure.ticker
{
    public class FpsCalculate
    {
        private const float FRAME_INTERVAL = 0.5f;
        private const int FPS_ARRAY_LENGTH = 8;

        private readonly float[] _array = new float[FPS_ARRAY_LENGTH];
        private int _frames;
        private int _fpsIndex;
        private float _prevtime;

        public float MoveNext()
        {
            ++_frames;
            var curtime = Time.realtimeSinceStartup;
            var time = curtime - _prevtime;
            var tick = (int)(time / FRAME_INTERVAL);
            // More than 100 intervals, or 50 seconds, since the last sample, as on the first call
            // or after a long stall: the baseline is reset and no sample is taken.
            if (tick > 100)
            {
                tick = 0;
                _prevtime = curtime;
            }

            // Needs at least 2 intervals, or 1.0 second. Example: time 1.3 gives tick 2 and time
            // 1.0, so fps is frames/1.0 and _prevtime moves by 1.0, leaving 0.3 seconds in the
            // next window.
            if (tick > 1)
            {
                time = tick * FRAME_INTERVAL;
                var fps = _frames / time;
                _frames = 0;
                _prevtime += time;
                _array[_fpsIndex] = fps;
                _fpsIndex = (_fpsIndex + 1) % FPS_ARRAY_LENGTH;
            }

            // Unfilled slots still count in the divisor, so the average ramps up over the first 8
            // samples.
            var ret = 0f;
            for (var i = 0; i < FPS_ARRAY_LENGTH; ++i)
            {
                ret += _array[i];
            }

            ret /= FPS_ARRAY_LENGTH;
            return ret;
        }
    }
}
