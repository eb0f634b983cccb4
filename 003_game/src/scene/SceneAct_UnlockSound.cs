/*
 * Only logs and marks the RpxZero context COMPLETE in OnStart; it has no other effect on sound or
 * the scene.
 */
#region

using pure.database.tree;
using pure.stateMachine.machine;

#endregion

namespace game.scene
{
	public class SceneAct_UnlockSound : CpxAction
	{
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			input.GetEntity<SceneEntity>()!.Print("SceneAct_UnlockSound OnStart");
			GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			return pure.behavior.BehaviorStatus.Running;
		}
	}
}
