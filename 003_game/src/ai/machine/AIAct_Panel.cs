/*
 * Opens or closes a named UI panel through PanelManager when the node starts. In Normal run mode
 * the node stays running until it is stopped from outside; in Immediate mode it succeeds at once.
 * With restoreAsExit set, OnStop undoes the change, so show true opens the panel on start and
 * closes it on stop.
 */
using System;
using game.mediator;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_Panel : CpxAction {
        public string panel;
        public bool show;
        public bool restoreAsExit;
        public RunMode runMode;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            if (show) PanelManager.Open(panel, null, null);
            else PanelManager.Close(panel);
            switch (runMode) {
                case RunMode.Forever: ctx.status = CompStatus.RUNING; break;
                case RunMode.Once: ctx.status = CompStatus.COMPLETE; break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => GetContext<RpxZero>(input).status.Get();

        /// <summary>
        /// The revert does not depend on runMode.
        /// </summary>
        protected override void OnStop(CpxInput input, CpxOutput output) {
            if (restoreAsExit) {
                if (show) PanelManager.Close(panel);
                else PanelManager.Open(panel, null, null);
            }
        }
    }
}
