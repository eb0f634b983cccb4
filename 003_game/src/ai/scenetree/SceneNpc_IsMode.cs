/*
 * Condition node: compares the host's mode with mode once in OnStart. It succeeds when the
 * comparison matches equal, so equal false tests for a different mode. OnUpdate reports that
 * stored result.
 */
using game.mono.data;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_IsMode : SceneActBase
	{
		public ActionMode mode;

		public bool equal;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			DefaultContext context = GetContext<DefaultContext>(input);
			bool inMode = input.host.mode == mode;
			context.status = ((inMode == equal) ? CompStatus.COMPLETE : CompStatus.FAILURE);
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			if (GetContext<DefaultContext>(input).status != CompStatus.COMPLETE)
			{
				return BehaviorStatus.Failure;
			}
			return BehaviorStatus.Success;
		}
	}
}
