/*
 * Waits until a named UI panel has been open and then closed. OnStart fetches the panel's mediator
 * and records the start time; a missing panel is logged and counts as success. Each update sets
 * `alreadyOpen` once the panel has been seen active, or once `waitOpenDuration` passes without it
 * opening. The action succeeds on the first update where `alreadyOpen` is set and the panel is
 * inactive.
 */
using UnityEngine;
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using game.mediator;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_WaitPanelClose : SceneActBase
	{
		class Context : BTContext
		{
			internal MediatorCore view;
			internal bool alreadyOpen;
			internal double startTime;
			protected override void Clean()
			{
				base.Clean();
				view = null;
				alreadyOpen = false;
				startTime = 0;
			}
		}

		public string panel;
		public float waitOpenDuration;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			ctx.view = PanelManager.GetMediator(panel);
			ctx.startTime = input.now;
			if (ctx.view == null) {
				ctx.status = CompStatus.COMPLETE;
				GlobalLogger.Error($"panel {panel} lost");
			} else {
				// A panel already open at start counts as opened, so closing it completes the
				// wait.
				ctx.alreadyOpen = ctx.view.active;
				ctx.status = CompStatus.RUNING;
			}
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING) {
				if (ctx.view.active) {
					ctx.alreadyOpen = true;
				}
				// Example: start at 10 with a duration of 2. If the panel never opens, the update
				// at 12.1 sees 2.1 > 2, sets `alreadyOpen`, and succeeds in that same update
				// because the panel is inactive.
				if (!ctx.alreadyOpen && !ctx.view.active) {
					if(input.now - ctx.startTime > waitOpenDuration) {
						ctx.alreadyOpen = true;
					}
				}
				if (ctx.alreadyOpen && !ctx.view.active) {
					ctx.status = CompStatus.COMPLETE;
				}
			}
			// This action never reports Fail; any status other than succ reports Running.
			return ctx.status != CompStatus.COMPLETE ? BehaviorStatus.Running : BehaviorStatus.Success;
		}
	}
}
