/*
 * Holds the scene machine until SceneCenter.followTarget exists, checking once in OnStart and then
 * on each update while the RpxZero context is still running.
 */
#region

using game.manager;
using pure.stateMachine.core;
using pure.stateMachine.machine;
using pure.behavior;
using pure.database.tree;

#endregion

namespace game.scene
{
	public class SceneAct_WaitCharacter : CpxAction
	{
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			input.GetEntity<SceneEntity>()!.Print("SceneAct_WaitCharacter OnStart");
			GetContext<RpxZero>(input).status = finish ? CompStatus.COMPLETE : CompStatus.RUNING;
		}

		protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			var ctx = GetContext<RpxZero>(input);
			if (ctx.status == CompStatus.RUNING)
			{
				ctx.status = finish ? CompStatus.COMPLETE : CompStatus.RUNING;
			}
			return ctx.status.Get();
		}

		/// <summary>
		/// Shared by both checks; any non-null follow target ends the wait.
		/// </summary>
		private static bool finish => SceneCenter.followTarget != null;
	}
}
