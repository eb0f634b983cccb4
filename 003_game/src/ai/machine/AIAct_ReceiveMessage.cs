/*
 * Plays a three-step exchange for a received message: an opening act tree, a think that decides,
 * and then an accept or reject reply tree. The three trees are looked up once at start for the
 * configured action type; any of them may be missing. The Prev phase covers the opening tree, and
 * the After phase is entered by think. Once the decision is made, the chosen task runs, or the
 * model goes Idle when nothing was decided.
 */
using System;
using game.ai.entity;
using game.ai.personality;
using game.ai.personality.task;
using game.ai.scenetree;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_ReceiveMessage : CpxAction
    {
        /// <summary>
        /// The think phase used to decide the reply; the model must support it or think throws.
        /// </summary>
        public ThinkPhase  think;
        public ActionType  action;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.Start(input, this);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.Tick(input.now);
            return ctx.status.Get();
        }

        private sealed class Context : RpxContext
        {
            private SourceScene _prev;
            private SourceScene _yes;
            private SourceScene _no;

            private SceneActRunner_Normal _runner;

            private Phase                   _phase;
            private NpcTask                 _nextTask;
            private IModelEntity            _model;
            private AIAct_ReceiveMessage    _cpx;

            internal void Start(CpxInput input, AIAct_ReceiveMessage cpx)
            {
                _model = input.GetEntity<IModelEntity>();
                _cpx   = cpx;
                status = CompStatus.RUNING;
                // Missing trees leave their field null, and create_runner turns that into "no tree
                // to play".
                _model.actionCollection.TryGet(cpx.action, ActionPhase.Normal,  out _prev);
                _model.actionCollection.TryGet(cpx.action, ActionPhase.Accept,  out _yes);
                _model.actionCollection.TryGet(cpx.action, ActionPhase.Rejfect, out _no);
                _phase = Phase.Prev;
                // Without an opening tree the decision is made at once, during Start.
                if (!create_runner(_prev)) { think(input.now); }
            }

            private bool create_runner(SourceActionCore act)
            {
                // The current tree is always released first, so at most one tree runs at a time.
                dispose_tree();
                if (act == null || act.root == null) { return false; }

                var tree = act.root;
                if (tree == null) { return false; }

                _runner = new SceneActRunner_Normal(tree);
                _runner.SetEntity(_model);
                _runner.Enter();

                return true;
            }

            internal void Tick(double now)
            {
                if (status != CompStatus.RUNING) { return; }

                if (_runner != null)
                {
                    _runner.Tick(now);
                    // A finished tree moves to the next phase; with no runner, Tick does nothing.
                    if (_runner.Done) { movenext(now); }
                }
            }

            private void think(double now)
            {
                var c = _model.thinkCollection;

                if (!c.Contains(_cpx.think))
                {
                    throw new Exception(
                                        $"{_model.name} require think at phase [{_cpx.think}]");
                }

                _phase    = Phase.After;
                _nextTask = c.Think(_cpx.think, now);

                // A null task picks the reject tree and a non-null one the accept tree. If that
                // tree is missing, status becomes Success immediately.
                if (_nextTask == null) { status = create_runner(_no) ? CompStatus.RUNING : CompStatus.COMPLETE; }
                else { status = create_runner(_yes) ? CompStatus.RUNING : CompStatus.COMPLETE; }

                // run_task acts only when status is already Success, that is when no reply tree
                // was started. While a reply tree plays, status stays Running and this call does
                // nothing; movenext runs the task when that tree ends.
                run_task();
            }

            private void run_task()
            {
                if (status == CompStatus.COMPLETE)
                {
                    if (_nextTask != null)
                    {
                        _nextTask.Execute(_model);
                    }
                    else { _model.mode = ActionMode.Idle; }
                }
            }

            private void movenext(double now)
            {
                dispose_tree();
                // The end of the opening tree triggers the decision; the end of a reply tree
                // finishes the node.
                if (_phase == Phase.Prev)
                {
                    think(now);
                    return;
                }

                status = CompStatus.COMPLETE;
                run_task();
            }

            private void dispose_tree()
            {
                if (_runner != null)
                {
                    _runner.Exit();
                    _runner = null;
                }
            }

            protected override void Clean()
            {
                dispose_tree();
                _prev = null;
                _yes  = null;
                _no   = null;
            }

            private enum Phase
            {
                Prev,
                After
            }
        }
    }
}
