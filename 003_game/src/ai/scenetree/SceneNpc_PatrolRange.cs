/*
 * Makes the host wander once within `radius` of a reference point, using `PatrolRuner_Area`. The
 * reference point is the NPC's birth point, or the host's current position when the host data is
 * not an `Aux_Npc`. OnStart applies the idle speed and animator values and enters the runner. Each
 * OnUpdate first calls `fetch_speed` and then ticks the runner, succeeding once the runner is
 * Done. Pausing clears `speedOk`, so the first update after resume reads the speed again and
 * reapplies the animator values.
 */
using UnityEngine;
using pure.database.tree;
using game.ai.entity;
using game.ai.runner;
using pure.behavior;
using pure.utils.animation;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_PatrolRange : SceneActBase
	{
		class Context : BTContext
		{
			internal readonly ai.auxliliary.SpeedSource speed = new ai.auxliliary.SpeedSource();
			internal PatrolRuner_Area runner;
			/// <summary>
			/// Becomes true only after `TryGetSpeed` succeeds inside `fetch_speed`. While it is
			/// false, every update repeats the read. OnStart does not set it, so the first update
			/// always reads the speed again.
			/// </summary>
			internal bool speedOk;
			internal void Clear()
			{
				if (runner != null) {
					runner.Exit();
				}
				runner = null;
				speed.entity = null;
				speedOk = false;
			}

			protected override void Clean()
			{
				base.Clean();
				Clear();
			}
		}

		/// <summary>
		/// Distance around the reference point, passed to the runner's Preset. Defaults to 5.
		/// </summary>
		public float radius = 5f;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var context = GetContext<Context>(input);
			context.speed.entity = input.host;
			var host = input.host;
			var npc = host.data as Aux_Npc;
			// A host set up by `SceneNpc_SetBirthPlace` patrols around the point where that action
			// ran.
			var referPosition = npc != null ? npc.birthPoint : host.position;
			context.runner = PatrolRuner_Area.Get();
			host.physic.TryGetSpeed(mono.data.ActionMode.Idle, out var speedData);
			context.speed.origin = speedData.speed;
			new AnimatorSetJob().SetInt(host, AnimatorType.SpeedMode, speedData.speedMode);
			new AnimatorSetJob().SetBool(host, AnimatorType.IsRunning, true);
			context.runner.Set(host, context.speed);
			context.runner.Preset(radius, referPosition);
			context.runner.isOnce = true;
			context.runner.Enter();
			context.status = CompStatus.RUNING;
		}

		/// <summary>
		/// Returns at once after a successful read. Otherwise it writes the animator values and
		/// speed origin even when the read failed, and tries again on the next update.
		/// </summary>
		private static void fetch_speed(IModelEntity entity, Context ctx)
		{
			if (ctx.speedOk)
				return;
			ctx.speedOk = entity.physic.TryGetSpeed(mono.data.ActionMode.Idle, out var speedData);
			new AnimatorSetJob().SetInt(entity, AnimatorType.SpeedMode, speedData.speedMode);
			new AnimatorSetJob().SetBool(entity, AnimatorType.IsRunning, true);
			ctx.speed.entity = entity;
			ctx.speed.origin = speedData.speed;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING) {
				fetch_speed(input.host, ctx);
				ctx.runner.Tick(input.now);
				if (ctx.runner.Done) {
					ctx.Clear();
					ctx.status = CompStatus.COMPLETE;
				}
			}
			// This action only reports Running or Success, never Fail.
			return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
		}

		protected override void OnPause(SceneInput input, SceneOutput output)
		{
			Context context = GetContext<Context>(input);
			if (context.runner != null) {
				context.runner.Pause();
				// Cleared so that `fetch_speed` reapplies speed and animator state after the
				// pause.
				context.speedOk = false;
			}
		}

		protected override void OnResume(SceneInput input, SceneOutput output)
		{
			Context context = GetContext<Context>(input);
			if (context.runner != null) {
				context.runner.Resume();
			}
		}
	}
}
