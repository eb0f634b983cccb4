/*
 * Makes a blinded unit wander while the Blind buff flag is set. It repeatedly picks a random point
 * near where the buff began, finds a path there asynchronously, walks it with an RVO path runner,
 * then picks another. The path search is an IEnumerator stepped once per UpdateBuff call rather
 * than a Unity coroutine. The runner and the search both live in the per-input Context that
 * RpxBuffContext drives.
 */
using UnityEngine;
using game.ai.entity;
using game.ai.runner;
using pure.behavior;
using pure.stateMachine.machine;
using System.Collections;
using game.ai.auxliliary;
using game.mono.data;
using pure.utils.mathTools;

namespace game.ai.machine {
    public class AIAct_BuffBlind : CpxAction {
        /// <summary>
        /// Half the side of the square wandered in, in world units around the start point.
        /// </summary>
        public float wanderRadius = 5f;
        class Context : RpxBuffContext {
            Vector3 _center;
            PathRunner_RVO    _runner;
            IEnumerator       _process;
            SpeedSource _speed = new SpeedSource();
            float           _wanderRadius;
            internal Context Set(AIAct_BuffBlind cpx) {
                _wanderRadius = cpx.wanderRadius;
                return this;
            }

            protected override BuffControlMode buffMode
                => BuffControlMode.Blind;

            protected override void OnBuffEnter() {
                // The centre is fixed at entry, so the unit keeps wandering around that spot
                // rather than drifting from it.
                _center = model.position;
            }

            protected override void UpdateBuff(double now) {
                // A new search starts only when neither a walk nor a search is in progress.
                if (_runner == null && _process == null)
                    _process = findpath_process();
                if (_process != null) {
                    if (!_process.MoveNext())
                        _process = null;
                }
                if (_runner != null) {
                    _runner.Tick(now);
                    if (_runner.Done)
                        remove_runner();
                }
            }
            IEnumerator findpath_process() {
                remove_runner();
                // Each axis lerps between minus and plus the radius by nextRandom. With a radius
                // of 5 and a random value of 0.25, that axis gets -2.5.
                Vector3 offset = new Vector3(
                    Mathf.Lerp(-_wanderRadius, _wanderRadius, model.nextRandom), 0,
                    Mathf.Lerp(-_wanderRadius, _wanderRadius, model.nextRandom));
                var dst = _center + offset;
                using (var asyncPath = new AsyncPath()) {
                    var handler = asyncPath.finder.Find(model, dst);
                    while (!handler.isDone)
                        yield return null;
                    // On a failed search the enumerator ends and UpdateBuff clears it, so the next
                    // tick tries a fresh random point.
                    if (handler.error)
                        yield break;
                    _runner = PathRunner_RVO.Get();

                    var aux_physic = model.GetAttach<Aux_Physic>();
                    // The unit walks at the Idle speed and speed mode from Aux_Physic when
                    // available, otherwise at the model's own speed with speed mode 0.
                    if(aux_physic!=null && aux_physic.TryGetSpeed(ActionMode.Idle, out var data)){
                        _speed.origin = data.speed;
                        new AnimatorSetJob()
                            .SetInt(model, pure.utils.animation.AnimatorType.SpeedMode, data.speedMode);
                    }
                    else{
                        new AnimatorSetJob()
                            .SetInt(model, pure.utils.animation.AnimatorType.SpeedMode, 0);
                        _speed.origin = model.speed;
                    }
                    new AnimatorSetJob()
                        .SetBool(model, pure.utils.animation.AnimatorType.IsRunning,true);
                    _speed.entity = model;
                    _runner.Set(model,
                            _speed,
                            handler.path)
                        .Enter();
                    _process = null;
                }
            }

            void remove_runner() {
                if (_runner != null) {
                    _runner.Exit();
                    _runner = null;
                }
            }

            protected override void OnBuffExit() {
                _process = null;
                remove_runner();
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
            => GetContext<Context>(input)
               .Set(this)
               .Start(input);

        protected override BehaviorStatus OnUpdate(CpxInput input,
            CpxOutput output) {
            var ctx = GetContext<Context>(input);
            ctx.Tick(input);
            return ctx.status.Get();
        }
    }
}
