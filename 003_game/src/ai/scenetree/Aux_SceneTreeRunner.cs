/*
 * Runs a scene tree with no enter or exit work, and detaches itself from its entity once its act
 * completes.
 */
using UnityEngine;
using game.ai.entity;
using pure.behavior;
using game.scene;

namespace game.ai.scenetree
{
	/// <summary>
	/// 剧情执行器
	/// </summary>
	public class Aux_SceneTreeRunner : SceneActRunnerBase
	{
		public Aux_SceneTreeRunner(SceneActRoot root) : base(root)
		{
		}

		public Aux_SceneTreeRunner(SceneActRoot root, BehaviorTree<SceneInput, SceneOutput> node) : base(root, node)
		{
		}

		protected override void OnEnter()
		{

		}

		protected override void OnExit()
		{

		}

		/// <summary>
		/// Completion only detaches this runner from its entity; the entity itself is left alive.
		/// </summary>
		protected override void OnActComplete()
		{
			entity.Detach(this);
		}
	}
}
