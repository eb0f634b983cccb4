/*
 * Moves the host to another nav layer and succeeds at once.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
	public sealed class SceneAct_SetNavLayer : SceneActBase
	{
		public int layer;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			// The cast to short keeps only the low 16 bits in the default unchecked context, so
			// 70000 becomes 4464.
			input.host.navLayer = (short)layer;
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
