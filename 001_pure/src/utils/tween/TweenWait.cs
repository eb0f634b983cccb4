/*
 * Implements a pooled tween that only waits. Obtain sets the wait length as the tween's delay.
 * Update then adds frame delta time once playing, and when the total reaches that delay it stops
 * and triggers completion. Release resets the instance and hands it back to the shared pool, so it
 * must not be touched afterwards.
 */
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace pure.utils.tween
{
    [LuaCallCSharp]
    public class TweenWait : TweenCore, IRecycle, IPoolableTween
    {
        private static CachePool<TweenWait> pool = new CachePool<TweenWait>(10, 10);
        private float _interval;

        public void Release()
        {
            Reset();
            pool.Back(this);
        }

        public static TweenWait Obtain(float seconds)
        {
            var result = pool.Get();
            result.delay = seconds;
            return result;
        }

        public override TweenCore FastForward()
        {
            // Marks the whole wait as elapsed, so any later Update finds the total already at or
            // past delay.
            _interval = delay;
            return base.FastForward();
        }

        public override TweenCore Rewind()
        {
            _interval = 0;
            return base.Rewind();
        }

        public override void Update()
        {
            if (state == TweenState.PLAYING || state == TweenState.STARTED)
            {
                if (state == TweenState.STARTED)
                {
                    // The STARTED frame only records the start and switches to PLAYING, so
                    // counting delta time begins on the next frame.
                    _interval = 0;
                    startTime = GetCurrentTime();
                    state = TweenState.PLAYING;
                }
                else
                {
                    _interval += GetDeltaTime();
                    if (_interval >= delay)
                    {
                        Stop();
                        TriggerComplete();
                    }
                }
            }
        }
    }
}
