/*
 * Runs an actor's scene act and can block control. When built with `isLock`, it adds itself as a
 * scene locker on enter and removes itself on exit, and it reports IOLock as its mode. When the
 * act completes, it detaches from its entity.
 */
using pure.behavior;
using game.scene;

namespace game.ai.scenetree
{
	public class SceneActRunner_Actor : SceneActRunnerBase, IControlBlocker
	{
		/// <summary>
		/// Fixed at construction, so OnEnter and OnExit always pair the same add and remove.
		/// </summary>
		private readonly bool _isLocker;
		public SceneActRunner_Actor(SceneActRoot root, BehaviorTree<SceneInput, SceneOutput> node, bool isLock) : base(root, node)
		{
			_isLocker = isLock;
		}

		protected override void OnEnter()
		{
			if (_isLocker)
			{
				SceneManager.AddLocker(this);
			}
		}

		protected override void OnExit()
		{
			if (_isLocker)
			{
				SceneManager.RemoveLocker(this);
			}
		}

		protected override void OnActComplete()
		{
			entity.Detach(this);
		}

		public SceneSpecialMode sceneMode => SceneSpecialMode.IOLock;
	}
}
