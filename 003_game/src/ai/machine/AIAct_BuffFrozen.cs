/*
 * Freezes a unit while the Frozen buff flag is set by stopping its animator. RpxBuffContext ends
 * the action once the flag clears.
 */
using UnityEngine;
using game.ai.entity;
using game.ai.runner;
using pure.behavior;
using pure.stateMachine.machine;
using game.ai.auxliliary;
using game.mono.data;
using pure.utils.animation;
using pure.utils.memory;
using UnityEngine.UI;

namespace game.ai.machine {
    public class AIAct_BuffFrozen : CpxAction {
        class Context : RpxBuffContext {
            protected override BuffControlMode buffMode
                => BuffControlMode.Frozen;

            protected override void OnBuffEnter() {
                new AnimatorSpeedJob().Call(model, 0);
            }

            protected override void UpdateBuff(double now) {
                // There is no per-tick work; the freeze is held by the zero animator speed set on
                // entry.
                ;
            }

            protected override void OnBuffExit() {
                // Exit restores normal animation speed and resets the Block animator int. It runs
                // from Clean whether or not entry ran.
                new AnimatorSpeedJob().Call(model, 1);
                new AnimatorSetJob().SetInt(model, AnimatorType.Block, 0);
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
