/*
 * Disposes the previous scene before the current one goes on. OnStart fires the dispose trigger on
 * the previous scene's runtime controller, and OnUpdate polls until that scene reports isDisposed.
 * With no previous scene the step completes in OnStart.
 */
#region

using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.core;
using pure.stateMachine.machine;

#endregion

namespace game.scene
{
	public sealed class SceneAct_DestroyPrev : CpxAction
	{
		private sealed class Context : RpxContext
		{
			internal SceneEntity? prev;

			/// <summary>
			/// Drops the held scene reference when the context is cleaned.
			/// </summary>
			protected override void Clean()
			{
				prev = null;
			}
		}

		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			var scene = input.GetEntity<SceneEntity>()!;
			scene.Print("SceneAct_DestroyPrev OnStart");
			var ctx = GetContext<Context>(input);
			ctx.prev = scene.previous;
			if (ctx.prev == null)
			{
				ctx.status = CompStatus.COMPLETE;
			}
			else
			{
				ctx.prev.runtimeController.GetParam().SetTrigger(SceneMachineType.TRIGGER_DISPOSE);
				ctx.status = CompStatus.RUNING;
			}
		}

		protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			var ctx = GetContext<Context>(input);
			if (ctx.prev is { isDisposed: true })
			{
				ctx.status = CompStatus.COMPLETE;
			}
			return ctx.status.Get();
		}
	}
}
