/*
 * Stuns a unit while the Vertigo buff flag is set. The running animation stops on entry, nothing
 * happens per tick, and the Block animator int is reset when the context is cleaned.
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

namespace game.ai.machine {
    public class AIAct_BuffVertigo : CpxAction {
        class Context : RpxBuffContext {
            protected override BuffControlMode buffMode
                => BuffControlMode.Vertigo;

            protected override void OnBuffEnter() {
                // Only the running flag is cleared; speed and path are not touched here.
                new AnimatorSetJob().SetBool(model, AnimatorType.IsRunning, false);
            }

            protected override void UpdateBuff(double now) {
                ;
            }

            protected override void OnBuffExit() {
                // This runs from Clean even when the buff was already gone at start.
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
