/*
 * Runs a fade-out tree. When the act completes, the runner marks its entity for disposal and then
 * detaches itself.
 */
using pure.behavior;
using game.ai.entity;
using game.scene;

namespace game.ai.scenetree
{
	/// <summary>
	/// 淡出执行器
	/// </summary>
	public class Aux_FadeOutTree : SceneActRunnerBase
	{
		public Aux_FadeOutTree(SceneActRoot root) : base(root)
		{
		}

		public Aux_FadeOutTree(SceneActRoot root, BehaviorTree<SceneInput, SceneOutput> node) : base(root, node)
		{
		}

		protected override void OnEnter()
		{

		}

		protected override void OnExit()
		{

		}

		protected override void OnActComplete()
		{
			// Marking happens before Detach, while this runner is still attached to the entity.
			entity.MarkWillDispose();
			entity.Detach(this);
		}
	}
}
