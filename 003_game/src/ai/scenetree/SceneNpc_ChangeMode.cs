/*
 * Sets the host's action mode to the configured value and finishes with success in OnStart.
 */
using game.mono.data;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_ChangeMode : SceneActBase
	{
		public ActionMode mode;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			input.host.mode = mode;
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
