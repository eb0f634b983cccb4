/*
 * Opens the loading transition panel and prepares progress reporting. It registers the configured
 * slots on the scene's load data, waits for the panel to become active and finish fading, attaches
 * a Lua-driven progress bar when the view and Lua file exist, then holds for extraWait. OnUpdate
 * steps that enumerator by hand and completes when it ends.
 */
#region

using System.Collections;
using game.mediator;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.stateMachine.core;
using pure.stateMachine.machine;
using UnityEngine;

#endregion

namespace game.scene
{
	public sealed class SceneAct_TransitionShow : CpxAction
	{
		private sealed class Context : RpxContext
		{
			internal MediatorCore? panel;
			internal IEnumerator? process;

			protected override void Clean()
			{
				panel = null;
				process = null;
			}
		}

		public string? panel;
		public string? luaFile;
		public float extraWait;
		public bool supportOutput;

		public string[] slots = null!;

		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			var ctx = GetContext<Context>(input);
			var scene = input.GetEntity<SceneEntity>()!;
			scene.outputPrint = supportOutput;
			scene.Print("SceneAct_TransitionShow OnStart");
			ctx.panel = PanelManager.Open(panel, null, null);
			// If the panel cannot be opened, the step completes without registering slots or a
			// bar.
			if (ctx.panel == null)
			{
				ctx.status = CompStatus.COMPLETE;
				return;
			}
			var data = scene.loadData!;
			foreach (var value in slots)
			{
				data.AddSlot(value);
			}
			data.transitionPanel = ctx.panel;
			ctx.status = CompStatus.RUNING;
			ctx.process = process(ctx, input.GetEntity<SceneEntity>()!);
		}

		private IEnumerator process(Context ctx, SceneEntity scene)
		{
			while (ctx.panel!.active == false)
			{
				yield return null;
			}
			while (ctx.panel.fading)
			{
				yield return null;
			}
			var panel = ctx.panel.view;
			if (panel && LuaManager.TryGet(luaFile!, out var lua))
			{
				// Assigning the bar also adds the load data to it through the property setter.
				scene.loadData.progressBar = new LuaLoaderBar(panel!, lua!);
			}
			if (extraWait > 0.0001f)
			{
				// Uses unscaled time, so the wait still runs with a time scale of zero; values at
				// or below 0.0001 count as no wait.
				var t = Time.unscaledTime + extraWait;
				while (Time.unscaledTime < t)
				{
					yield return null;
				}
			}
		}

		protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			var ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING && ctx.process != null)
			{
				if (!ctx.process.MoveNext())
				{
					ctx.process = null;
					ctx.status = CompStatus.COMPLETE;
				}
			}
			return ctx.status.Get();
		}
	}
}
