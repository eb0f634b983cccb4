/*
 * Plays a jump along a jump path and holds the node in running until the tween finishes. A path
 * stored on the blackboard under BB_JUMP_POINT wins; otherwise one is looked up from the entity's
 * position. With no path the node succeeds at once without jumping.
 */
using game.ai.entity;
using game.ai.runner;
using game.mono.mono;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine.machine;
using game.physic;

namespace game.ai.machine {
    public class AIAct_Jump : CpxAction {
        /// <summary>
        /// Per-node state holding the active runner; Clean calls Exit on it, so a node stopped
        /// during a jump still exits the runner taken from TweenJumpRunner.Get.
        /// </summary>
        sealed class Context : RpxContext {
            internal TweenJumpRunner runner;

            protected override void Clean() {
                if (runner != null) {
                    runner.Exit();
                    runner = null;
                }
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            var path = input.control.blackboard.Get<NavCppJumPath>(AIMachineParameter.BB_JUMP_POINT) ?? find_path(model);
            if (path != null) {
                ctx.runner = TweenJumpRunner.Get();
                ctx.runner.Set(model, path);
                ctx.runner.Enter();
                ctx.status = CompStatus.RUNING;
            } else ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING) {
                ctx.runner.Tick(input.now);
                // When Done, the runner is exited and cleared here, so Clean later finds nothing
                // to exit.
                if (ctx.runner.Done) {
                    ctx.runner.Exit();
                    ctx.runner = null;
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            return ctx.status.Get();
        }

        /// <summary>
        /// A jump area found at the position gives a path that is cloned and has its head set to
        /// the entity's position. Otherwise the navigation scene is asked, and path stays null when
        /// it finds none.
        /// </summary>
        static NavCppJumPath find_path(IMovable model) {
            var pos = model.position;
            var jumpArea = JumpArea_Dll.FindArea(pos);
            if (jumpArea) return jumpArea.FindPath(pos).Clone().SetHead(model.position);
            NavCppJumPath path = null;
            model.navScene.TryFindJumpPath(model.position, ref path);
            return path;
        }
    }
}
