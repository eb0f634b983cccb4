/*
 * Under the Chaos buff, the unit repeatedly fires its slot-0 attack at a random point around
 * itself. It starts a new AttackRunner each time the previous one finishes.
 */
using UnityEngine;
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine.vo;
using game.lua;
using game.mono.data;
using pure.behavior;
using pure.stateMachine.machine;
using pure.utils.mathTools;

namespace game.ai.machine {
    public class AIAct_BuffChaos : CpxAction {
        class Context : RpxBuffContext {
            AttackRunner _runner;
            protected override BuffControlMode buffMode
                => BuffControlMode.Chaos;

            protected override void OnBuffEnter() {
                if (!model.isHost)
                    Debug.LogError("Buff Chaos if for host only");
            }

            protected override void UpdateBuff(double now) {
                if (_runner != null) {
                    _runner.Tick(now);
                    if (_runner.Done)
                        remove_fire();
                }
                // This is checked after the tick, so a finished attack is replaced within the same
                // update. If no attack data is returned, the next update tries again.
                if (_runner == null)
                    tryfire();
            }

            void tryfire() {
                AttackVO vo;
                if (!BridgeSkillUtils.TryOptAttackVO(new OperationVO{slot = 0},out vo))
                    return;

                // A random heading in degrees turns the unit, and the aim point lies along it at a
                // distance lerped between the attack's min and max range. With ranges 2 and 6 and
                // a random value of 0.5, the point is 4 units away.
                float angle = model.nextRandom* 360;
                var dir = VectorMath.Rotate(Vector3.forward, angle);
		
                dir = dir.normalized * Mathf.Lerp(vo.minRange, vo.maxRange,model.nextRandom);
                model.orientation = angle;
                vo.position       = model.position + dir;
                _runner = new AttackRunner();
                _runner.SetVO(vo).SetEntity(model).Enter();
            }

            void remove_fire() {
              if(_runner!=null){
                  _runner.Dispose();
                  _runner = null;
              }
            }

            protected override void OnBuffExit() {
                remove_fire();
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output) {
            GetContext<Context>(input)
                .Start(input);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input,
            CpxOutput output) {
            var ctx = GetContext<Context>(input);
            ctx.Tick(input);
            return ctx.status.Get();
        }
    }
}
