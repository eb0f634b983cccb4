/*
 * Abstract base for tweens driven by manual updates. It holds timing, easing, loop and callback
 * settings, tracks a TweenState, and exposes setters that return this so calls can be chained.
 * Time comes from TweenManager's clock. Play stamps the start time, registers with TweenManager
 * unless selfTick is set, and fires the start callback; Stop unregisters and fires the stop
 * callback once. Subclasses supply Update to advance the animation, and Chain queues another tween
 * by wrapping the current complete callback.
 */
using UnityEngine;
using System.Collections;
using XLua;

namespace pure.utils.tween
{
    /// <summary>
    /// 动画基类,手动update, 再也不费脑子了, 什么飞行模式, 都无所谓了
    /// 自动那种才是狗屁
    /// </summary>
    [LuaCallCSharp]
    public abstract class TweenCore : ITweenUpdatable
    {
        // 动画结束时在管理器里自动清空
        public bool autoCleanUp;

        // 设置true,则在自身的tick函数里更新, 反之则是管理器
        public bool selfTick;
        
        // 当前已执行的时间
        public float currentTime;

        // 动画开始时的时间
        protected double startTime;

        // 延迟
        public float delay;
        
        // 动画时长
        public float duration;
        
        // 缓动
        public TweenEasingCallback ease;
        
        // 不受Unity.Time.timeScale影响
        public bool isTimeScaleIndependent;

        // 重复次数
        public int loopCount; 
        
        // 重复方式
        public TweenWrapMode loopType; 
        
        // 名字 可以通过名字查找 动画
        public string name;
        
        // 曲线
        public AnimationCurve curveData;

        /// <summary>
        /// True only between RegisterToManager and RemoveFromManager, so the manager never receives
        /// the same tween twice.
        /// </summary>
        protected bool registered;
        
        #region event

        // 完成回调
        public TweenCallback tweenComplete;
        
        // 一次循环完成
        public TweenCallback tweenLoopComplete;
        
        // 暂停
        public TweenCallback tweenPaused;
        
        // 继续
        public TweenCallback tweenResumed;
        
        // 开始
        public TweenCallback tweenStarted;
        
        // 停止
        public TweenCallback tweenStopped;
        
        #endregion

        #region property
        
        /// <summary>
        /// Set only by SetEaseType, together with ease; assigning ease directly leaves this value
        /// unchanged.
        /// </summary>
        public EaseType easeType { get; private set; }

        /// <summary>
        /// 结束所用的是偏移量吗?
        /// </summary>
        public bool endIsOffset { get; protected set; }

        public TweenState state { get; protected set; }

        public double elapsedTime
        {
            // Pause does not move startTime, so this value keeps growing while the tween is
            // paused.
            get { return this.GetCurrentTime() - startTime; }
        }

        #endregion

        #region  interface

        public virtual TweenCore SetIsTimeScaleIndependent(bool value)
        {
            isTimeScaleIndependent = value;
            return this;
        }

        /// <summary>
        /// 串一个新动画, 当前动画播放完成后，执行
        /// </summary>
        /// <param name="tween"></param>
        /// <param name="initFunc">在完成回调之后执行</param>
        /// <returns></returns>
        public virtual TweenCore Chain(TweenCore tween, System.Action initFunc)
        {
            if (tween == null)
            {
                throw new System.ArgumentNullException("tween");
            }

            // Captures tweenComplete as it is now, so a later OnComplete on this tween replaces
            // the chain. On completion the old callback runs first, then initFunc, then
            // tween.Play. Chaining twice on one tween nests the nodes: after a.Chain(b) and
            // a.Chain(c), a's completion plays b and then c.
            var a = new ChainNode()
            {
                tween = tween,
                action = initFunc,
                callback = this.tweenComplete
            };

            tweenComplete = a.Create;

            // Returning the new tween lets a call like a.Chain(b, f).Chain(c, g) build the
            // sequence a, b, c.
            return tween;
        }

        /// <summary>
        /// 立刻完成
        /// </summary>
        public virtual TweenCore FastForward()
        {
            this.currentTime = 1f;
            return this;
        }


        /// <summary>
        /// 当前时间
        /// </summary>
        protected double GetCurrentTime()
        {
            return TweenManager.currentTime;
        }

        protected float GetDeltaTime()
        {
            return TweenManager.delta;
        }


        protected float GetTimeElapsed()
        {
            var s = state;
            if (s == TweenState.PLAYING || s == TweenState.PAUSED)
            {
                // Clamped to duration: with duration 2 and 3.5 s since start this gives 2; any
                // state other than PLAYING or PAUSED gives 0.
                return Mathf.Min((float)(GetCurrentTime() - startTime), this.duration);
            }

            return 0;
        }


        public virtual TweenCore Play()
        {
            // The state becomes STARTED, not PLAYING, so Pause does nothing until something moves
            // the state to PLAYING.
            state = TweenState.STARTED;
            startTime = GetCurrentTime();
            currentTime = 0;

            RegisterToManager();

            TriggerStarted();

            return this;
        }


        public virtual TweenCore Pause()
        {
            var s = state;
            // Pausing a tween that is already paused fires tweenPaused again.
            if (s == TweenState.PLAYING || s == TweenState.PAUSED)
            {
                state = TweenState.PAUSED;
                TriggerPaused();
            }

            return this;
        }


        public virtual TweenCore Resume()
        {
            if (state == TweenState.PAUSED)
            {
                state = TweenState.PLAYING;
                TriggerResumed();
            }

            return this;
        }


        /// <summary>
        /// 重启动画
        /// </summary>
        public virtual TweenCore Rewind()
        {
            this.currentTime = 0;
            // Restarts timing only; state, registration and callbacks stay as they are.
            this.startTime = GetCurrentTime();
            return this;
        }

        public virtual TweenCore Stop()
        {
            if (state != TweenState.STOPPED)
            {
                // The tween is unregistered before the callback runs, so a stop callback that
                // calls Play registers it again cleanly.
                RemoveFromManager();

                state = TweenState.STOPPED;
                TriggerStopped();
            }

            return this;
        }

        public virtual TweenCore SetCurve(AnimationCurve c)
        {
            curveData = c;
            return this;
        }

        public virtual TweenCore SetEaseType(EaseType t)
        {
            easeType = t;
            ease = TweenEasingFunctions.GetFunction(t);
            return this;
        }

        public virtual TweenCore SetEaseType(int t)
        {
            // The int is cast to EaseType without a range check.
            return this.SetEaseType((EaseType)t);
        }

        public virtual TweenCore SetDelay(float t)
        {
            delay = t;
            return this;
        }

        public virtual TweenCore SetLoopType(TweenWrapMode lt)
        {
            loopType = lt;
            return this;
        }

        public virtual TweenCore SetLoopCount(int c)
        {
            loopCount = c;
            return this;
        }

        public virtual TweenCore SetDuration(float t)
        {
            this.duration = t;
            return this;
        }

        public TweenCore SetEndRelative(bool value)
        {
            endIsOffset = value;
            return this;
        }

        public TweenCore SetSelfTick(bool value)
        {
            this.selfTick = value;
            return this;
        }

        #endregion

        #region callback

        public TweenCore OnComplete(TweenCallback fn)
        {
            // Replaces the callback rather than adding to it, which also discards any chain set up
            // by Chain.
            tweenComplete = fn;

            return this;
        }


        public TweenCore OnLoopComplete(TweenCallback fn)
        {
            tweenLoopComplete = fn;

            return this;
        }


        public TweenCore OnPaused(TweenCallback fn)
        {
            tweenPaused = fn;

            return this;
        }

        public TweenCore OnResumed(TweenCallback fn)
        {
            tweenResumed = fn;

            return this;
        }

        public TweenCore OnStart(TweenCallback fn)
        {
            tweenStarted = fn;

            return this;
        }


        public TweenCore OnStop(TweenCallback fn)
        {
            tweenStopped = fn;
            return this;
        }

        #endregion


        #region  trigger

        protected virtual void TriggerComplete()
        {
            if (tweenComplete != null)
            {
                tweenComplete(this);
            }
        }

        protected virtual void TriggerPaused()
        {
            if (tweenPaused != null)
            {
                tweenPaused(this);
            }
        }

        protected virtual void TriggerResumed()
        {
            if (tweenResumed != null)
            {
                tweenResumed(this);
            }
        }

        protected virtual void TriggerStarted()
        {
            if (tweenStarted != null)
            {
                tweenStarted(this);
            }
        }

        protected virtual void TriggerStopped()
        {
            if (tweenStopped != null)
            {
                tweenStopped(this);
            }
        }

        #endregion

        protected void RegisterToManager()
        {
            // A selfTick tween is never added to the manager.
            if (!registered && !this.selfTick)
            {
                TweenManager.Add(this);
                registered = true;
            }
        }

        protected void RemoveFromManager()
        {
            if (registered)
            {
                TweenManager.Remove(this);
                registered = false;
            }
        }


        public virtual void Reset()
        {
            // Leaves duration, loopCount, name, state, easeType, endIsOffset and registration as
            // they were; ease goes back to Linear while easeType keeps its old value.
            ease = TweenEasingFunctions.Linear;
            loopType = TweenWrapMode.None;
            currentTime = 0;
            delay = 0;
            autoCleanUp = false;
            isTimeScaleIndependent = false;
            selfTick = false;
            startTime = 0;

            tweenComplete = null;
            tweenLoopComplete = null;
            tweenPaused = null;
            tweenResumed = null;
            tweenStarted = null;
            tweenStopped = null;
            curveData = null;
        }

        public virtual IEnumerator WaitForCompletion()
        {
            // Run as a coroutine, this yields once per frame and ends only when the state reaches
            // STOPPED.
            while (state != TweenState.STOPPED)
            {
                yield return false;
            }
        }


        protected float EaseByCurve(float t)
        {
            // Without a curve, the input goes through the linear ease.
            if (curveData != null)
            {
                return curveData.Evaluate(t);
            }

            return TweenEasingFunctions.Linear(t);
        }


        public abstract void Update();

        /// <summary>
        /// 串联节点: 先执行原完成回调, 再执行初始化函数, 最后播放下一个动画
        /// </summary>
        internal sealed class ChainNode
        {
            internal System.Action action;
            internal TweenCore tween;
            internal TweenCallback callback;

            /// <summary>
            /// Has the TweenCallback shape, so it can stand in for tweenComplete; tw is the
            /// finished tween and is passed on to the earlier callback.
            /// </summary>
            internal void Create(TweenCore tw)
            {
                if (callback != null)
                {
                    callback(tw);
                }

                if (action != null)
                {
                    action();
                }

                this.tween.Play();
            }
        }
    }
}
