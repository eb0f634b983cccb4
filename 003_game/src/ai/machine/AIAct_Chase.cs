/*
 * Runs a unit toward a chosen target until it is within the next attack's maximum range. A
 * ChaseRunner does the moving and calls back into the Context for its arrival test and
 * destination. Normally the destination is the target's position. When the runner reports
 * BlockOut, calc_block picks a detour point to one side, based on which side other units crowd the
 * approach. On cleanup the target's last position becomes the next attack's aim point, and OnStop
 * turns the running animation off.
 */
using game.ai.entity;
using game.ai.runner;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.animation;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.machine {
    public class AIAct_Chase : CpxAction {
        /// <summary>
        /// interval and threshold are passed straight to the ChaseRunner; target selects which of
        /// the unit's targets to chase.
        /// </summary>
        public float      interval;
        public float      threshold;
        public TargetType target;

        class Context : RpxContext, IArriveDeterminat, IDestinyCaculator {
            enum TryDirection {
                Left,
                Right,
            }

            ChaseRunner  _runner;
            IModelEntity _target;
            /// <summary>
            /// _tryCount counts detour attempts in this chase; _dirCount counts attempts on the
            /// current side.
            /// </summary>
            int          _tryCount;
            int          _dirCount;
            TryDirection _tryDir;
            IModelEntity _model;

            internal void Start(CpxInput input, AIAct_Chase def) {
                _model  = input.GetEntity<IModelEntity>();
                _target = _model.targets.Get(def.target);
                if (_target == null) {
                    status = CompStatus.COMPLETE;
                    return;
                }
                var atk   = _model.attackCollection.next;
                // With no queued attack the start check uses a range of 2, but IsArrive then never
                // reports arrival.
                var range = atk != null ? atk.maxRange : 2f;
                if (_model.DistanceTo(_target) <= range) {
                    status = CompStatus.COMPLETE;
                    return;
                }
                _tryCount = 0;
                _dirCount = 0;
                new AnimatorSetJob().SetBool(_model, AnimatorType.IsRunning, true);
                _runner = ChaseRunner.Get()
                                    .Set(_model, _target)
                                    .SetDestinyCalculator(this)
                                    .SetReachCheck(this)
                                    .Set(def.interval, def.threshold, true);
                _runner.Enter();
                status = CompStatus.RUNING;
            }

            internal void OnUpdate(double now) {
                if (status == CompStatus.RUNING) {
                    _runner.Tick(now);
                    if (_runner.Done)
                        status = CompStatus.COMPLETE;
                }
            }

            void clear_runner() {
                if (_runner != null) {
                    _runner.Exit();
                    _runner = null;
                }
            }

            protected override void Clean() {
                var atk = _model.attackCollection.next;
                // The next attack is aimed at where the target stood when the chase ended.
                if (atk != null && _target != null)
                    atk.position = _target.position;
                _target = null;
                clear_runner();
            }

            public bool IsArrive() {
                var atk = _model.attackCollection.next;
                if (atk == null)
                    return false;
                return _model.DistanceTo(_target) <= atk.maxRange;
            }

            void IArriveDeterminat.PathDestiniy(Vector3 dst) {
            }

            public Vector3 Caculate(ChaseRetry retry) {
                if (retry != ChaseRetry.BlockOut)
                    return calc_normal();
                return calc_block();
            }

            Vector3 calc_normal() {
                return _target.position;
            }

            Vector3 calc_block() {
                var aoi = SceneCenter.aoi;
                if (aoi == null)
                    return _target.position;
                var dst     = _target.position;
                var extent  = Vector2.one * 5f;
                // Only units inside a 10 by 10 square centred on the target are considered.
                var area    = new Rect(VectorMath.ToVec2(dst) - extent, extent * 2f);
                var forward = VectorMath.ToVec2(dst - _model.position);
                using (var recycle = new RecycleListVO<IModelEntity>()) {
                    var list = recycle.list;
                    aoi.GetObjectInArea<IModelEntity>(in area, list);
                    // maxSqr starts at 4, so the detour radius is at least 2, growing to the
                    // distance of the farthest nearby unit from the target.
                    var maxSqr   = FloatMathExtensions.Sqr(2f);
                    var negative = 0;
                    var positive = 0;
                    var self     = _model.position;
                    for (var i = 0; i < list.Count; i++) {
                        var other = list[i];
                        if (other == _model || other == _target)
                            continue;
                        var offset = dst - other.position;
                        var flat   = VectorMath.ToVec2(offset);
                        var sqr    = offset.sqrMagnitude;
                        if (sqr > maxSqr)
                            maxSqr = sqr;
                        // Units whose direction to the target opposes this unit's approach are
                        // skipped. The rest are counted by the sign of the cross product of their
                        // offset from this unit with the approach direction.
                        if (VectorMath.Dot(flat, forward) < 0f)
                            continue;
                        if (VectorMath.Cross(VectorMath.ToVec2(other.position - self), forward) < 0f)
                            negative++;
                        else
                            positive++;
                    }
                    var radius   = Mathf.Sqrt(maxSqr);
                    var toTarget = dst - _model.position;
                    var side     = new Vector3(-toTarget.z, 0f, toTarget.x).normalized;
                    // The first attempt picks Left when more counted units gave a positive cross
                    // product, otherwise Right. Attempts one to five stay on that side, and the
                    // sixth flips it and restarts the count.
                    if (_tryCount == 0) {
                        _tryDir = positive > negative ? TryDirection.Left : TryDirection.Right;
                    }
                    else if (_dirCount > 4) {
                        _tryDir   = _tryDir != TryDirection.Left ? TryDirection.Left : TryDirection.Right;
                        _dirCount = 0;
                    }
                    _tryCount++;
                    _dirCount++;
                    if (_tryDir == TryDirection.Right)
                        side *= -1f;
                    // The side vector is the approach direction turned a quarter turn in the
                    // ground plane. With this unit at the origin, the target at (0,0,4) and a
                    // radius of 3, Left gives (-3,0,0) and Right gives (3,0,0).
                    var pos    = side * radius + _model.position;
                    // A jitter of length nextRandom is added, at an angle of PI plus twice
                    // nextRandom radians.
                    var angle  = Mathf.PI + _model.nextRandom * 2f;
                    var length = _model.nextRandom;
                    return pos + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * length;
                }
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output) {
            GetContext<Context>(input)
                .Start(input, this);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            ctx.OnUpdate(input.now);
            return ctx.status.Get();
        }

        protected override void OnStop(CpxInput input, CpxOutput output) {
            base.OnStop(input, output);
            // The running flag is cleared on every stop, including when the chase ended at start
            // without moving.
            new AnimatorSetJob().SetBool(input.entity as IModelEntity, AnimatorType.IsRunning, false);
        }
    }
}
