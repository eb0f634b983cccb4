/*
 * Flags the scene entity for disposal with MarkWillDispose and completes its RpxZero context at
 * once, with no waiting in OnUpdate.
 */
#region

using game.manager;
using pure.database.tree;
using pure.stateMachine.machine;

#endregion

namespace game.scene
{
	public class SceneAct_ClearFinal : CpxAction
	{
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			var scene = input.GetEntity<SceneEntity>()!;
			scene.Print("SceneAct_ClearFinal OnStart");
			scene.MarkWillDispose();
			GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			return pure.behavior.BehaviorStatus.Running;
		}
	}
}
