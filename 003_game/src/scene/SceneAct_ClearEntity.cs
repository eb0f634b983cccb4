/*
 * Tears down runtime state between scenes by disposing every entity through EntityManager and
 * clearing the main-thread scene-life ticker, then marks the RpxZero context COMPLETE within
 * OnStart.
 */
#region

using game.manager;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.ticker;

#endregion

namespace game.scene
{
	public class SceneAct_ClearEntity : CpxAction
	{
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			EntityManager.DisposeAllEntities();
			GameTicker.mainThreadSceneLife.Clear();
			input.GetEntity<SceneEntity>()!.Print("SceneAct_ClearEntity OnStart");
			GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			return pure.behavior.BehaviorStatus.Running;
		}
	}
}
