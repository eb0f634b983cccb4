/*
 * Removes the cached action at the given type and phase from the host's action collection, then
 * succeeds immediately.
 */
using game.mono.data;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_ClearActionCache : SceneActBase
	{
		public ActionType mode;

		public ActionPhase phase;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			input.host.actionCollection.RemoveCacheAt(mode, phase);
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
