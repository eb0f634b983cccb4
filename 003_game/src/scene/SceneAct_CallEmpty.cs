/*
 * A state-machine action that logs a line, raises the scene's Empty event to its listeners and
 * marks its RpxZero context complete when it starts, then reports success on every update.
 */
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.scene
{
    public class SceneAct_CallEmpty : CpxAction
    {
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var scene = input.GetEntity<SceneEntity>();
            scene.Print("SceneAct_CallEmpty OnStart");
            scene.Invoke(SceneEventType.Empty);
            GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
        }

        protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return pure.behavior.BehaviorStatus.Success;
        }
    }
}
