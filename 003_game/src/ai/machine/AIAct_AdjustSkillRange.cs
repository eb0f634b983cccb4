/*
 * Backs a unit away from its current target when it stands closer than the minimum range of its
 * next attack. Start picks a goal point once. A ChaseRunner then walks there, using this context
 * both as its destination source and as its arrival test. The action reports OK as soon as the
 * distance reaches the minimum range, the runner finishes, or the runner reports BlockOut.
 */
using game.ai.entity;
using game.ai.runner;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using UnityEngine;

namespace game.ai.machine {
    public sealed class AIAct_AdjustSkillRange : CpxAction {
        sealed class Context : RpxContext, IArriveDeterminat, IDestinyCaculator {
            ChaseRunner       _runner;
            IModelEntity      _target;
            float             _min;
            Vector3           _newPos;
            IModelEntity      _model;
            internal void Start(IModelEntity me) {
                _model = me;
                var atk = _model.attackCollection.next;
                // With no next attack, no current target or no goal point, the action succeeds
                // immediately without a runner, so Tick never touches _runner.
                if (atk == null) {
                    status = CompStatus.COMPLETE;
                    return;
                }
                _target = _model.targets.Get(TargetType.Current);
                if (_target == null) {
                    status = CompStatus.COMPLETE;
                    return;
                }
                _min = atk.minRange;
                if (_model.DistanceTo(_target) >= _min) {
                    //既然已经在范围内了就不管了
                    status = CompStatus.COMPLETE;
                    return;
                }
                // The query starts at the target and points away from it through this unit, at a
                // length of radius plus minimum range. A radius of 0.5 and a minRange of 3 ask for
                // 3.5.
                if (!tryget_position(out _newPos)) {
                    status = CompStatus.COMPLETE;
                    return;
                }
                _runner = ChaseRunner.Get()
                                    .Set(_model, _target)
                                    .SetDestinyCalculator(this)
                                    .SetReachCheck(this)
                                    .Set( 0,0,false);
                _runner.Enter();
                status = CompStatus.RUNING;
            }

            internal void Tick(double now) {
                if (status == CompStatus.RUNING) {
                    _runner.Tick(now);
                    if (_runner.Done)
                        status = CompStatus.COMPLETE;
                    // This is checked every tick alongside the runner, so the action ends as soon
                    // as the range is reached, even mid-path.
                    if (_model.DistanceTo(_target) >= _min)
                        status = CompStatus.COMPLETE;
                }
            }

            bool tryget_position(out Vector3 p) {
                var nav = _model.navScene;
                var dir = _model.position - _target.position;
                return nav.TryScreenPassable(_target.position, dir,
                    _model.radius + _min, out p);
            }

            protected override void Clean() {
                if (_runner != null) {
                    _runner.Exit();
                    _runner = null;
                }
                _model  = null;
                _target = null;
            }

            public bool IsArrive() {
                return _model.DistanceTo(_target) >= _min;
            }

            void IArriveDeterminat.PathDestiniy(Vector3 dst) {

            }

            /// <summary>
            /// The goal never changes; a BlockOut retry also sets OK, so the action ends with the
            /// unit wherever it stands.
            /// </summary>
            public Vector3 Caculate(ChaseRetry retry) {
                if (retry == ChaseRetry.BlockOut) {
                    status = CompStatus.COMPLETE;
                    return _newPos;
                }
                return _newPos ;
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output) {
            GetContext<Context>(input)
               .Start(input.GetEntity<IModelEntity>());
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            ctx.Tick(input.now);
            return ctx.status.Get();
        }
    }
}
