/*
 * Looks up a scene-action tree source by the Unity instance id in action. If found, it puts the
 * source into the host's action collection at the given type and phase. A missing object is
 * ignored, and the node always succeeds.
 */
using game.mono.ai;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_ChangeActionSource : SceneActBase
	{
		public ActionType mode;

		public ActionPhase phase;

		public int action;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			TreeSource<SceneActRoot> obj = GameObjectUtils.InstanceIdToObject<TreeSource<SceneActRoot>>(action);
			if (obj)
			{
				input.host.actionCollection.Change(mode, phase, obj);
			}
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
