/*
 * Moves an entity so it keeps a fixed offset from its follow target, using a chase runner that
 * calls back into this node for its destination and for the arrival test. OnStart fills the
 * per-tree Context: it clears the Current target, reads the Follow target and the assist data, and
 * records the offset from the target to the position the assist data computes. Each update ticks
 * the runner. When the runner reports done, the context exits it, zeroes both velocities and
 * halts. The offset and the last forecast point are state shared between the context and the
 * runner's callbacks.
 */
using game.ai.entity;
using game.ai.runner;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using UnityEngine;

namespace game.ai.machine
{
    public class AIAct_FollowTarget : CpxAction
    {
        /// <summary>
        /// interval and threshold go unchanged into the runner's Set call together with true, so
        /// their meaning is the runner's.
        /// </summary>
        public float interval;
        public float threshold;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            GetContext<Context>(input).Start(input, interval, threshold);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var rc = GetContext<Context>(input);
            rc.OnUpdate(input.now);
            return rc.status.Get();
        }

        private sealed class Context : RpxContext, IDestinyCaculator, IArriveDeterminat
        {
            private ChaseRunner _runner;
            private IModelEntity _target;
            private AssistData _assist;
            private Vector3 _forcast;
            private Vector3 _offset;
            private IModelEntity _self;

            internal void Start(CpxInput input, float interval, float threshold)
            {
                _self = input.GetEntity<IModelEntity>();
                _self.targets.Set(TargetType.Current, null);

                _target = _self.targets.Get(TargetType.Follow);

                _assist = _self.data.assist;
                // Only an entity with assist data can follow; any other entity makes OnStart throw
                // before a runner exists.
                if (_assist == null)
                {
                    throw new System.Exception("follow only use for npc");
                }

                _runner = ChaseRunner.Get()
                        .Set(_self, _target)
                        .SetDestinyCalculator(this)
                        .SetReachCheck(this)
                        .Set(interval, threshold, true)
                    ;

                // The offset is fixed once per start. For example, an assist position of (12,0,5)
                // with the target at (10,0,5) gives (2,0,0), so every later destination is the
                // target's position plus (2,0,0).
                _offset = _assist.CalcPosition(_self, _target) - _target.position;

                _runner.Enter();
                status = CompStatus.RUNING;
            }

            internal void OnUpdate(double now)
            {
                // After halting, updates do nothing, so the runner, which is null by then, is
                // never ticked.
                if (status != CompStatus.RUNING) return;
                _runner.Tick(now);
                if (!_runner.Done) return;
                clear_runner();
                status = CompStatus.COMPLETE;

            }

            private void clear_runner()
            {
                // The guard lets both completion and Clean call this without exiting the runner
                // twice.
                if (_runner == null) return;
                _runner.Exit();
                _self.velocity = Vector3.zero;
                _self.preferVelocity = Vector3.zero;
                _runner = null;
            }

            protected override void Clean()
            {
                clear_runner();
                _self = null;
                _assist = null;
                _target = null;
            }

            Vector3 IDestinyCaculator.Caculate(ChaseRetry retry)
            {
                // The destination is stored in _forcast so that IsArrive measures against the same
                // point the runner was given.
                return _forcast = _target.position + _offset;
            }

            bool IArriveDeterminat.IsArrive()
            {
                // The squared distance is compared with 1, so the arrival radius is one unit. An
                // offset of (0.6,0,0.8) gives 0.36 + 0.64 = 1 and counts as arrived.
                return (_forcast - _self.position).sqrMagnitude <= 1;
            }

            void IArriveDeterminat.PathDestiniy(Vector3 dst)
            {
                // A path destination from the runner replaces the forecast, so arrival is then
                // measured to that point instead.
                _forcast = dst;
            }
        }
    }
}
