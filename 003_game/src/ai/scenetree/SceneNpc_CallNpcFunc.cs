/*
 * Runs the host's NPC function through the Lua bridge and waits for the answer. OnStart sets the
 * context Running and passes its callback, which later sets Success or Failed; OnUpdate stays
 * Running until then and maps the result.
 */
using game.lua;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_CallNpcFunc : SceneActBase
	{
		private class Context : BTContext
		{
			internal void callback(bool suc)
			{
				base.status = suc ? CompStatus.COMPLETE : CompStatus.FAILURE;
			}
		}

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			ctx.status = CompStatus.RUNING;
			BridgeCallLua.CallNpcFunc(input.host, ctx.callback);
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			Context ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING)
			{
				return BehaviorStatus.Running;
			}
			if (ctx.status != CompStatus.COMPLETE)
			{
				return BehaviorStatus.Failure;
			}
			return BehaviorStatus.Success;
		}
	}
}
