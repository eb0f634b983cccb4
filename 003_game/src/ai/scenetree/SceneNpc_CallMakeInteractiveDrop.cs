/*
 * Asks the Lua bridge to create an interactive drop for the host from lootId; success is set
 * before the call, so the node finishes at once.
 */
using game.lua;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
	public class SceneNpc_CallMakeInteractiveDrop : SceneActBase
	{
		public int lootId;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
			BridgeCallLua.MakeInteractiveDrop(input.host, lootId);
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
