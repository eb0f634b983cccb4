/*
 * Sets scene.runing, then waits duration seconds of input.now before applying the configured async
 * upload buffer size and time slice to QualitySettings and completing.
 */
#region

using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.core;
using pure.stateMachine.machine;
using UnityEngine;

#endregion

namespace game.scene
{
	public class SceneAct_LastLoadAction : CpxAction
	{
		public float duration;
		public int asyncUploadBufferSize;
		public int asyncUploadTimeSlice;
		private sealed class Context : RpxContext
		{
			internal double time;
		}

		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			var scene = input.GetEntity<SceneEntity>()!;
			scene.Print("SceneAct_LastLoadAction OnStart");
			var ctx = GetContext<Context>(input);
			scene.runing = true;
			ctx.status = CompStatus.COMPLETE;
			ctx.time = input.now;
			ctx.status = CompStatus.RUNING;
		}

		protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			var ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING)
			{
				// Elapsed time since OnStart; with duration 2 and a start at 10, the settings
				// apply on the first update where now is at least 12.
				if (input.now - ctx.time >= duration)
				{
					QualitySettings.asyncUploadBufferSize = asyncUploadBufferSize;
					QualitySettings.asyncUploadTimeSlice = asyncUploadTimeSlice;
					ctx.status = CompStatus.COMPLETE;
				}
			}
			return ctx.status.Get();

		}
	}
}
