/*
 * Plain runner that does nothing when its act completes and stays attached to its entity.
 */
using pure.behavior;

namespace game.ai.scenetree
{
	public class SceneActRunner_Normal : SceneActRunnerBase
	{
		/// <summary>
		/// Passes `root` twice, so the root also serves as the tree this runner executes.
		/// </summary>
		public SceneActRunner_Normal(SceneActRoot root) : this(root, root)
		{
		}

		public SceneActRunner_Normal(SceneActRoot root, BehaviorTree<SceneInput, SceneOutput> node) : base(root, node)
		{
		}

		protected override void OnActComplete()
		{
		}
	}
}
