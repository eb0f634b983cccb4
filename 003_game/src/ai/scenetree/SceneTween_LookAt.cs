/*
 * Turns an entity to face a resolved target over time, as one action of a scene behaviour tree.
 * OnStart picks the entity: the scene's follow target when forHost is set, otherwise the tree's
 * host. It then resolves the target's position, computes the end orientation, and either snaps
 * there at once or starts a 0-to-1 tween. OnUpdate feeds the tween's value into an angle lerp each
 * tick until the tween stops. Per-run state lives in Context, fetched by GetContext for each
 * input. When instant is set, the entity's physic orientation-interpolation lock count is raised
 * while the tween runs unpaused.
 */
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.utils.tween;
using UnityEngine;using pure.utils.mathTools;

namespace game.ai.scenetree
{
    public sealed class SceneTween_LookAt : SceneActBase
    {
        #region ================ SONDATA
        public TargetObject target;
        public float duration;
        public TweenWrapMode wrapMode;
        public EaseType easeType;
        public int loops;
        public bool forHost;
        public bool instant;

        #endregion


        #region ================ CONTEXT

        /// <summary>
        /// Per-run state. The lock count on _physic is raised once in Cache and lowered once: Pause
        /// lowers it and Resume raises it again, and clear lowers it only when not paused. Example:
        /// Cache +1, Pause -1, then Stop leaves it alone, for a net change of 0.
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
            /// The start angle is the entity's current orientation, so the lerp runs from where it
            /// is now. _physic is taken only when instant is true; otherwise no lock is held.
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
                    // LerpAngle takes the short way round: from 350 to 10 at t = 0.5 it yields
                    // 360, not 180.
                    float v = Mathf.LerpAngle(_start, _end, t);
                    _target.orientation = v;
                }
            }

            #endregion


            #region ================ OPERATION
            internal void Pause()
            {
                // Repeated pauses are ignored, so the lock count is lowered only once per pause.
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
                if (!_paused) return;
                _paused = false;
                tween.Resume(now);

                if (_physic != null)
                {
                    _physic.orientIntepolateLockCount++;
                }
            }


            /// <summary>
            /// Shared by Stop and Clean. Clearing _target makes any later SetProgress do nothing.
            /// </summary>
            void clear()
            {
                if (_physic != null && !_paused)
                {
                    _physic.orientIntepolateLockCount--;
                }
                _paused = false;
                tween.Reset();
                _target = null;
                _physic = null;

            }

            internal void Stop()
            {
                // Writes the exact end angle before clearing, so the entity ends on the target
                // heading whatever the last tween sample was.
                SetProgress(1);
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

            // With forHost the follow target is cast to IModelEntity, so it must be one.
            IModelEntity entity = forHost ? (IModelEntity)SceneCenter.followTarget : input.host;

            object target_obj;
            Vector3 target_position;
            // Throws when the target cannot be resolved or is neither an IModelEntity nor a
            // GameObject.
            if (!this.target.TryGet(entity, out target_obj) || !tryget_position(target_obj, out target_position))
            {
                throw new System.Exception($"{this.target} target is null");
            }

            ctx.status = CompStatus.RUNING;

            // The heading comes from the offset to the target, passed through ToVec2 and
            // normalised. Only this final angle is stored, so the target is not tracked while the
            // tween runs.
            var orient_end = VectorMath.CalcOrientV2(VectorMath.ToVec2(target_position - entity.position).normalized);

            ctx.Cache(entity, orient_end, instant);

            // Near-zero durations and Quick mode skip the tween. Stop sets the end angle and marks
            // the context COMPLETE, so OnUpdate returns Success at once.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                ctx.Stop();
                return;
            }
            // The tween only produces a 0-to-1 progress for SetProgress. A loops value of -1 is
            // passed as int.MaxValue.
            ctx.tween.SetStartValue(0)
                     .SetEndValue(1)
                     .SetDuration(duration)
                     .SetEaseType(easeType)
                     .SetLoopCount(loops == -1 ? int.MaxValue : loops)
                     .SetLoopType(wrapMode)
                     .Play(input.now);


        }

        /// <summary>
        /// Accepts an entity or a GameObject; anything else reports false with a zero position.
        /// </summary>
        static bool tryget_position(object obj, out Vector3 pos)
        {
            if (obj is IModelEntity ent)
            {
                pos = ent.position;
                return true;
            }

            if (obj is GameObject go)
            {
                pos = go.transform.position;
                return true;
            }

            pos = Vector3.zero; return false;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);

            // 完成动画然后停止
            if (ctx.status == CompStatus.RUNING)
            {
                if (input.mode == ProcessMode.Quick)
                {
                    ctx.Stop();
                }
                else
                {
                    // Each tick samples the tween at input.now and applies it. Once the tween
                    // reaches STOPPED, Stop snaps to the end and finishes the action.
                    ctx.SetProgress(ctx.tween.Update(input.now));
                    if (ctx.tween.state == TweenState.STOPPED)
                    {
                        ctx.Stop();
                    }
                }
            }


            // Only RUNING maps to Running; every other status reports Success.
            return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        /// <summary>
        /// Goes through Context rather than the tween directly, so the physic lock is released
        /// while paused and taken back on resume.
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
