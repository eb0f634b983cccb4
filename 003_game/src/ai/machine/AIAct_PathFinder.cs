/*
 * Finds a navigation path on a worker thread and stores it on the blackboard under BB_PATH_INFO.
 * Input comes from the PathSourceData stored under BB_PATH_SOURCE_DATA; without it the node logs
 * an error, removes any old path info and succeeds. OnUpdate only reports the context status,
 * which the worker sets to success when it finishes.
 */
using game.ai.entity;
using game.ai.machine;
using game.ai.machine.vo;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine.machine;
using pure.utils.debug;
using pure.utils.task;

namespace game.ai.machine {
    public class AIAct_PathFinder : CpxAction {
        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            if (input.control.blackboard.TryGet(AIMachineParameter.BB_PATH_SOURCE_DATA, out PathSourceData vo)) {
                // The entity, data, controller and context are passed as arguments, so the worker
                // reaches them without going through the node.
                ThreadSystem.Run(find_path, input.GetEntity<IModelEntity>(), vo, input.control, ctx);
            }
            else {
                GlobalLogger.Error("not path vo found");
                input.control.blackboard.Remove(AIMachineParameter.BB_PATH_INFO);
                ctx.status = CompStatus.COMPLETE;
            }
        }

        /// <summary>
        /// Runs off the main thread. A found path is written to the blackboard, and nothing is
        /// written when none is found. An exception is logged and the path info removed. The
        /// finally block sets success in every case, so the node always completes and never fails.
        /// </summary>
        static void find_path(IModelEntity model, PathSourceData vo,
            RpxController controller, IBTContext ctx
        ) {
            try {
                var radius = model.radius;
                var scene = model.navScene;
                var context = new PathFindContext {
                    source = vo.start, destiny = vo.destiny, radius = radius, loopAdd = model.data.pathFindLoopAdd
                };
                var status = scene.FindPath(context, out var nodeDataArrays);
                if ((status & PathFoundResult.Success) != 0) controller.blackboard.Set(AIMachineParameter.BB_PATH_INFO, nodeDataArrays);
            }
            catch (System.Exception e) {
                GlobalLogger.Error(e);
                controller.blackboard.Remove(AIMachineParameter.BB_PATH_INFO);
            }
            finally {
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => GetContext<RpxZero>(input).status.Get();
    }
}
