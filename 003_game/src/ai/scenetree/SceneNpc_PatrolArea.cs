/*
 * Patrols the host once through an event area. OnStart finds the area and any excluded nav
 * switchers by Unity instance id. It then sets up a pooled PatrolRuner_Area with the host and a
 * SpeedSource, marks it to run once and enters it. OnUpdate refreshes the speed if needed and
 * ticks the runner until it is done, then clears the context and succeeds. Pause and resume go to
 * the runner, and a missing area fails the node.
 */
using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.runner;
using game.mono.area;
using game.mono.data;
using game.mono.mono;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.animation;
using pure.utils.debug;
using pure.utils.memory;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_PatrolArea : SceneActBase
	{
		private class Context : BTContext
		{
			internal PatrolRuner_Area runner;

			internal bool speedOk;

			internal readonly SpeedSource speed = new SpeedSource();

			internal List<NavSwitcher_Dll> excludes = new List<NavSwitcher_Dll>();

			internal void Clear()
			{
				if (this.runner != null)
				{
					this.runner.Exit();
					this.runner = null;
				}

				this.speedOk = false;
				this.excludes.Clear();
			}

			protected override void Clean()
			{
				base.Clean();
				this.Clear();
			}
		}

		public int area;

		public int[] excludes;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			Context context = GetContext<Context>(input);
			EventArea_Dll eventArea = GameObjectUtils.InstanceIdToObject<EventArea_Dll>(area);
			if (!eventArea)
			{
				GlobalLogger.Error($"{input.host.name}.{this} area {area} lost");
				context.status = CompStatus.FAILURE;
			}
			else
			{
				context.excludes.Clear();
				// Ids that do not resolve to a NavSwitcher_Dll are skipped; they do not fail the
				// node.
				for (int i = 0; i < excludes.Length; i++)
				{
					NavSwitcher_Dll navSwitcher = GameObjectUtils.InstanceIdToObject<NavSwitcher_Dll>(excludes[i]);
					if ((bool)navSwitcher)
					{
						context.excludes.Add(navSwitcher);
					}
				}
				fetch_speed(input.host, context);
				context.runner = game.ai.runner.PatrolRuner_Area.Get();
				context.runner.Set(input.host, context.speed).Preset(eventArea).SetExclude(context.excludes);
				context.runner.isOnce = true;
				context.runner.Enter();
				context.status = CompStatus.RUNING;
			}
		}

		/// <summary>
		/// Reads the idle-mode speed from physics, sets the animator speed mode and running flag,
		/// and feeds the speed source. speedOk stops repeat calls, so when TryGetSpeed fails, it is
		/// tried again on every update.
		/// </summary>
		private static void fetch_speed(IModelEntity entity, Context ctx)
		{
			if (ctx.speedOk)
			{
				return;
			}

			ctx.speedOk = entity.physic.TryGetSpeed(ActionMode.Idle, out var speed);
			new AnimatorSetJob().SetInt(entity, AnimatorType.SpeedMode, speed.speedMode);
			new AnimatorSetJob().SetBool(entity, AnimatorType.IsRunning, true);
			ctx.speed.entity = entity;
			ctx.speed.origin = speed.speed;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			Context ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING)
			{
				fetch_speed(input.host, ctx);
				ctx.runner.Tick(input.now);
				if (ctx.runner.Done)
				{
					ctx.Clear();
					ctx.status = CompStatus.COMPLETE;
				}
			}

			// A missing area leaves Failed, and any status other than Running or Success maps to
			// Failed.
			return ctx.status switch
			{
				CompStatus.RUNING => BehaviorStatus.Running,
				CompStatus.COMPLETE => BehaviorStatus.Success,
				_ => BehaviorStatus.Failure
			};
		}

		/// <summary>
		/// Pausing resets speedOk, so the first update after resuming reads the speed again and
		/// reapplies the animator values.
		/// </summary>
		protected override void OnPause(SceneInput input, SceneOutput output)
		{
			Context context = GetContext<Context>(input);
			if (context.runner != null)
			{
				context.runner.Pause();
				context.speedOk = false;
			}
		}

		protected override void OnResume(SceneInput input, SceneOutput output)
		{
			Context context = GetContext<Context>(input);
			if (context.runner != null)
			{
				context.runner.Resume();
			}
		}
	}
}
