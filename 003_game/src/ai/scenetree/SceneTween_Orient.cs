/*
 * Rotates an entity to a fixed or offset heading over time, as a scene tree action. OnStart
 * chooses the entity and works out the end angle from orient, adding the current orientation when
 * isOffset is set. It then either snaps there or plays a 0-to-1 tween that OnUpdate turns into an
 * angle lerp each tick. Context holds per-run state. When instant is set, Context holds one count
 * on the entity's physic orientation-interpolation lock while the tween runs unpaused.
 */
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneTween_Orient : SceneActBase
    {
        #region ================ SONDATA
        public float duration;
        public TweenWrapMode wrapMode;
        public EaseType easeType;
        public float orient;
        public int loops;
        public bool forHost;
        public bool isOffset;
        public bool instant;

        #endregion


        #region ================ CONTEXT

        /// <summary>
        /// Pause releases the lock and Resume takes it back. clear releases it only when not
        /// paused. Stop releases it itself and nulls _physic first. Each of these paths releases
        /// the lock at most once.
        /// </summary>
        private class Context : BTContext
        {
            #region ================ EDITABLE
            private IModelEntity _target;

            internal readonly TweenStruct<float> tween = new TweenStruct<float>();
            private IAuxPhysic _physic;
            private float _start;
            private float _end;
            private bool _paused;
            /// <summary>
            /// The start angle is the entity's orientation at Cache time. The physic lock is taken
            /// only when instant is true.
            /// </summary>
            internal void Cache(IModelEntity entity, float end, bool instant)
            {
                _target = entity;
                _start = entity.orientation;
                _end = end;
                _physic = instant?_target.physic: null;
                if (_physic != null)
                {
                    _physic.orientIntepolateLockCount++;
                }
            }
            internal void SetProgress(float t)
            {
                if (_target != null)
                {
                    // LerpAngle goes the short way: from 10 towards 350 at t = 0.5 it gives 0.
                    float v = Mathf.LerpAngle(_start, _end, t);
                    _target.orientation = v;
                }

             
            }

            #endregion


            #region ================ OPERATION
            internal void Pause()
            {
                // A second Pause is a no-op, so the lock count cannot drop twice.
                if (_paused) return;
                _paused = true;
                tween.Pause();
                if (_physic != null)
                {
                    _physic.orientIntepolateLockCount--;
                }
            }

            internal void Resume(double now)
            {
                // Resume without a prior Pause does nothing, so the lock is not taken twice.
                if (!_paused) return;
                _paused = false;
                tween.Resume(now);
                if (_physic != null)
                {
                    _physic.orientIntepolateLockCount++;
                }
            }


            void clear()
            {
                // The paused check matters because Pause has already given the lock back.
                if (_physic != null && !_paused)
                {
                    _physic.orientIntepolateLockCount--;
                }
                // Clearing _target makes further SetProgress calls no-ops.
                _paused = false;
                tween.Reset();
                _target = null;
                _physic = null;
            }


            /// <summary>
            /// Snaps to the end, then releases the lock. Nulling _physic keeps clear from releasing
            /// it a second time.
            /// </summary>
            internal void Stop()
            {
                SetProgress(1);
                if (_physic != null)
                {
                    _physic.orientIntepolateLockCount--;
                    _physic = null;
                }
                clear();
                status = CompStatus.COMPLETE;
            }

            #endregion


            #region ================ INHERIT
            protected override void Clean()
            {
                base.Clean();
                clear();
            }
            #endregion
        }

        #endregion
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            // With forHost the follow target is cast to IModelEntity.
            IModelEntity entity = forHost ? (IModelEntity)SceneCenter.followTarget : input.host;
            // Example: current 90 and orient 45 give 135 when isOffset is true, and 45 when it is
            // false.
            var target_ori = isOffset ? entity.orientation + orient : orient;
            ctx.Cache(entity, target_ori, instant);

            ctx.status = CompStatus.RUNING;

            // Near-zero duration or Quick mode: Stop snaps to the end and marks COMPLETE, and
            // OnUpdate then reports Success.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                ctx.Stop();
                return;
            }

            // Progress runs from 0 to 1 with the given ease and wrap. A loops value of -1 is
            // passed as int.MaxValue.
            ctx.tween.SetStartValue(0)
                .SetEndValue(1)
                .SetDuration(duration)
                .SetEaseType(easeType)
                .SetLoopCount(loops == -1 ? int.MaxValue : loops)
                .SetLoopType(wrapMode)
                .Play(input.now);
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);

            // 完成動畫然後停止
            if (ctx.status == CompStatus.RUNING)
            {
                if (input.mode  == ProcessMode.Quick)
                {
                    ctx.Stop();
                }
                else
                {
                    // Sample the tween and apply it. On STOPPED, Stop snaps to the exact end angle
                    // and releases the lock.
                    ctx.SetProgress(ctx.tween.Update(input.now));
                    if (ctx.tween.state == TweenState.STOPPED)
                    {
                        ctx.Stop();
                    }
                }
            }

            // Anything but RUNING, including COMPLETE, is reported as Success.
            return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        /// <summary>
        /// Goes through Context so the physic lock follows the paused state.
        /// </summary>
        protected override void OnPause(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.Pause();
        }

        protected override void OnResume(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.Resume(input.now);
        }
    }
}
