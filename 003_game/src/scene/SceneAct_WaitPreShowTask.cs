/*
 * Waits until SceneManager.specialMode matches the configured condition, checking in OnStart and
 * on each update while running.
 */
#region

using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

#endregion

namespace game.scene
{
	public class SceneAct_WaitPreShowTask : CpxAction
	{
		public SceneSpecialMode mode;
		public bool check;

		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			input.GetEntity<SceneEntity>()!.Print("SceneAct_WaitPreShowTask OnStart");
			GetContext<RpxZero>(input).status = check_mode() ? CompStatus.COMPLETE : CompStatus.RUNING;
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			var ctx = GetContext<RpxZero>(input)!;
			if (ctx.status == CompStatus.RUNING)
			{
				ctx.status = check_mode() ? CompStatus.COMPLETE : CompStatus.RUNING;
			}
			return ctx.status.Get();
		}

		private bool check_mode()
		{
			// True when "any bit of mode is set" equals check; with check false, the step waits
			// until all of mode's bits are cleared.
			return ((SceneManager.specialMode & mode) != 0) == check;
		}
	}
}
