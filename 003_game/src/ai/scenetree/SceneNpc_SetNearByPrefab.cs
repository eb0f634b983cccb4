/*
 * Stores a prefab name in the host's nearby data, when the host has any, and succeeds at once. The
 * host must implement `ISceneObject`, or the cast throws.
 */
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using game.ai.entity;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_SetNearByPrefab : SceneActBase
	{
		/// <summary>
		/// Stored unchanged. This action does not load or check the prefab.
		/// </summary>
		public string prefab;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var nearbyData = input.host.nearbyData;
			if (nearbyData != null) {
				nearbyData.prefab = prefab;
			}
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
