/*
 * Walks the host once along a waypoint path as a behaviour-tree action. OnStart resolves the
 * waypoint object from the `path` instance id, reads the idle-mode speed, sets the animator speed
 * mode and running flag, and enters a `PatrolRuner_Path3D` in one-way mode. OnUpdate ticks that
 * runner until it reports Done, then exits it and succeeds. Pause and resume are passed to the
 * runner. Each tree's Context holds its own runner and speed source, so runs on different hosts
 * never share them.
 */
using game.ai.entity;
using game.ai.runner;
using pure.behavior;
using pure.database.tree;
using pure.utils.animation;
using UnityEngine;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_PatrolPath : SceneActBase
	{
		class Context : BTContext
		{
			internal mono.mono.PathWayPoint_Dll waypoints;
			internal PatrolRuner_Path3D runner;
			/// <summary>
			/// Exits the runner before dropping it, so a walk cut short is stopped. A second call
			/// does nothing because `runner` is already null.
			/// </summary>
			internal void Clear()
			{
				if (runner != null) {
					runner.Exit();
					runner = null;
				}
			}

			protected override void Clean()
			{
				base.Clean();
				Clear();
				waypoints = null;
				runner = null;
			}

			internal ai.auxliliary.SpeedSource speed = new ai.auxliliary.SpeedSource();
		}

		public int path;

		public bool forward;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var context = GetContext<Context>(input);
			context.waypoints = pure.utils.memory.GameObjectUtils.InstanceIdToObject<game.mono.mono.PathWayPoint_Dll>(path);
			// If the instance id resolves to no object, the action logs, reports Fail and never
			// creates a runner. OnPause and OnResume then skip the null runner.
			if (!context.waypoints) {
				pure.utils.debug.GlobalLogger.Error($"{input.host.name}.{this} area {path} lost");
				context.status = CompStatus.FAILURE;
				return;
			}
			var host = input.host;
			host.physic.TryGetSpeed(mono.data.ActionMode.Idle, out var speedData);
			new AnimatorSetJob().SetInt(host, AnimatorType.SpeedMode, speedData.speedMode);
			new AnimatorSetJob().SetBool(host, AnimatorType.IsRunning, true);
			context.speed.entity = host;
			context.speed.origin = speedData.speed;
			context.runner = PatrolRuner_Path3D.Get();
			// The runner moves the host at `context.speed`, whose origin is the idle speed read
			// just above.
			context.runner.Set(host, context.speed);
			context.runner.Preset(context.waypoints, PatrolMode.PathOneWay);
			context.runner.forward = forward;
			// `isOnce` is set so the walk can end. OnUpdate leaves Running only when `runner.Done`
			// turns true.
			context.runner.isOnce = true;
			context.runner.Enter();
			context.status = CompStatus.RUNING;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING) {
				ctx.runner.Tick(input.now);
				if (ctx.runner.Done) {
					ctx.Clear();
					ctx.status = CompStatus.COMPLETE;
				}
			}
			// Maps the status: running gives Running, succ gives Success, and anything else (the
			// lost-path case) gives Fail.
			return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Failure;
		}

		protected override void OnPause(SceneInput input, SceneOutput output)
		{
			Context context = GetContext<Context>(input);
			if (context.runner != null) {
				context.runner.Pause();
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
