/*
 * Configures the host's nearby range: the range mode, the radius, and an event area found from an
 * instance id. A host without nearby data is left unchanged, and the action succeeds on its first
 * update either way. The explicit cast to `ISceneObject` throws `InvalidCastException` for a host
 * that does not implement it.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using game.mono.range;
using UnityEngine;
using game.mono.area;
using game.mono.data;
using pure.utils.memory;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_SetNearByArea : SceneActBase
	{
		public RangeMode mode;
		public float radius;
		/// <summary>
		/// Instance id of an `EventArea_Dll`. The value -1 clears the area to null instead of
		/// looking it up.
		/// </summary>
		public int area;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var nearbyData = input.host.nearbyData;
			if (nearbyData != null) {
				nearbyData.range.mode = mode;
				nearbyData.range.radius = radius;
				// Any id other than -1 is passed to `InstanceIdToObject`, and its result is stored
				// as it is.
				nearbyData.range.area = area == -1 ? null : GameObjectUtils.InstanceIdToObject<EventArea_Dll>(area);
			}
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
