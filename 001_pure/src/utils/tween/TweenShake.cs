/*
 * Shakes a Vector3 around a start value for a set duration, fading the offset to zero, and passes
 * each frame's value to a callback. Instances come from a shared pool through Obtain and are
 * configured by fields or the chaining setters. Each Update advances one frame. When progress
 * reaches one, the tween stops and fires completion; if auto cleanup is on, it then resets and
 * returns to the pool, so the reference must not be used afterwards.
 */
using UnityEngine;
using pure.utils.memory;

namespace pure.utils.tween
{
    /// <summary>
    /// Vector3震动缓动
    /// </summary>
    public class TweenShake : TweenCore, IRecycle, IPoolableTween
    {
        static CachePool<TweenShake> pool = new CachePool<TweenShake>(10, 10);
        
        /// <summary>
        /// 移动速度
        /// </summary>
        public float speed = 10;
        Vector3 _currentValue;
        public TweenAssignmentCallback<Vector3> excute;
        /// <summary>
        /// 震动幅度
        /// </summary>
        public float magnitude;
        /// <summary>
        /// 初始坐标
        /// </summary>
        public Vector3 startValue;

        public static TweenShake Obtain()
        {
            // Pooled instances default to auto cleanup, so they go back to the pool when they
            // finish unless SetAutoCleanup(false) is called.
            var item = pool.Get();
            item.autoCleanUp = true;
            return item;
        }

        /// <summary>
        /// 创建一个震动缓动并开始执行
        /// </summary>
        /// <param name="start">初始值</param>
        /// <param name="magnitude">震动幅度</param>
        /// <param name="duration">震动时长</param>
        /// <param name="speed">震动速度</param>
        /// <param name="delay">延迟时长</param>
        /// <param name="autoClean">执行完毕后是否自动清理实例</param>
        /// <param name="onExecute">缓动回调</param>
        /// <returns></returns>
        public static TweenShake Obtain(Vector3 start, float magnitude, float duration, float speed, float delay,
            bool autoClean, TweenAssignmentCallback<Vector3> onExecute)
        {
            var item = Obtain();
            item.startValue = start;
            item.magnitude = magnitude;
            item.duration = duration;
            item.speed = speed;
            item.delay = delay;
            item.autoCleanUp = autoClean;
            item.excute = onExecute;
            return item;
        }

        /// <inheritdoc />
        public override void Update()
        {
            var now = this.GetCurrentTime();

            //控制器是否准备
            if (state == TweenState.STARTED)
            {
                // Nothing is emitted until the delay has passed. Then startTime moves to now and
                // progress restarts at zero, so the delay does not count toward the duration.
                if (now < startTime + delay)
                    return;
                startTime = now;
                currentTime = 0;
                state = TweenState.PLAYING;
            }

            //控制器未停止
            if (state != TweenState.PLAYING)
                return;

            //累计时间无需越界
            this.currentTime = Mathf.MoveTowards(currentTime, 1, this.GetDeltaTime() / this.duration);

            //震动强度
            var strength = (1 - this.currentTime) * this.magnitude;
            //随机偏移
            // The noise is read at the time played so far: the clock itself is too large for a float.
            var at = (float)this.elapsedTime * speed;
            // Progress is advanced by delta over duration and clamped at 1, so with duration 0.5
            // and 0.1-second frames it ends after five frames. Strength falls linearly: magnitude
            // 2 at progress 0.25 gives 1.5. Each noise value is mapped from about 0..1 to -1..1,
            // and distinct first coordinates keep the axes out of step.
            var deltaX = Mathf.PerlinNoise(0.33f, at) * 2.0f - 1.0f;
            var deltaY = Mathf.PerlinNoise(0.66f, at) * 2.0f - 1.0f;
            var deltaZ = Mathf.PerlinNoise(1f, at) * 2.0f - 1.0f;
            _currentValue = startValue + new Vector3(deltaX, deltaY, deltaZ) * strength;

            //事件回调
            this.excute?.Invoke(this._currentValue);

            //结束判定
            if (currentTime >= 1)
            {
                // Release comes last, so completion handlers still see the start value and
                // callback before Reset clears them.
                Stop();
                this.TriggerComplete();
                if (this.autoCleanUp)
                {
                    this.Release();
                }
            }
        }

        public void Release()
        {
           // Reset runs before the instance is pooled, so a reused instance carries no old
           // callback or start value.
           this.Reset();
           pool.Back(this);
        }
        
        /// <inheritdoc />
        public override void Reset()
        {
            // Speed and magnitude are not cleared here and keep their last values until they are
            // set again.
            base.Reset();
            startValue = Vector3.zero;
            _currentValue = Vector3.zero;
            excute = null;
        }

        /// <summary>
        /// 设置完成时自动清理
        /// </summary>
        public TweenShake SetAutoCleanup(bool value)
        {
            // Each setter returns this so that configuration can be chained after Obtain.
            this.autoCleanUp = value;
            return this;
        }

        /// <summary>
        /// 设置震动时间
        /// </summary>
        public TweenShake SetDuration(float value)
        {
            this.duration = value;
            return this;
        }

        /// <summary>
        /// 设置震动幅度
        /// </summary>
        public TweenShake SetMagnitude(float value)
        {
            this.magnitude = value;
            return this;
        }

        /// <summary>
        /// 设置震动速度
        /// </summary>
        public TweenShake SetSpeed(float value)
        {
            this.speed = value;
            return this;
        }

        /// <summary>
        /// 设置起始值
        /// </summary>
        public TweenShake SetStartValue(Vector3 value)
        {
            this.startValue = value;
            return this;
        }

        /// <summary>
        /// 设置是否TimeScale无关
        /// </summary>
        /// <param name="value"></param>
        public TweenShake SetTimeScaleInependent(bool value)
        {
            this.isTimeScaleIndependent = value;
            return this;
        }

        /// <summary>
        /// 添加事件
        /// </summary>
        /// <param name="fn"></param>
        public TweenShake OnExcute(TweenAssignmentCallback<Vector3> fn)
        {
            this.excute = fn;
            return this;
        }
    }
}
