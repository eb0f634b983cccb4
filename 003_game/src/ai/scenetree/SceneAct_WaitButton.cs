/*
 * Waits for a UI button set up from Lua. OnStart requires the module luaFile, calls its function
 * func with prefab and the context callback, and marks the context Running. OnUpdate returns
 * Running until Lua invokes the callback, which sets Success.
 */
using game.mono;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.utils;

namespace game.ai.scenetree
{
	public sealed class SceneAct_WaitButton : SceneActBase
	{
		private class Context : BTContext
		{
			internal void CallBack()
			{
				base.status = CompStatus.COMPLETE;
			}
		}

		public string luaFile;

		public string func;

		public string prefab;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			Context context = GetContext<Context>(input);
			LuaManager.Require<XLua.LuaTable>(luaFile).Get<XLua.LuaFunction>(func).Action<string, System.Action>(prefab, context.CallBack);
			context.status = CompStatus.RUNING;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			if (GetContext<Context>(input).status != CompStatus.COMPLETE)
			{
				return BehaviorStatus.Running;
			}
			return BehaviorStatus.Success;
		}
	}
}
