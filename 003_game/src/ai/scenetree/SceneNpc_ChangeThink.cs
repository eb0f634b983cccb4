/*
 * Swaps the host's thinking tree for one phase: it fetches the personality tree source by Unity
 * instance id from think and passes it to the think collection. Success is set first, so a missing
 * tree only logs an error.
 */
using game.ai.personality;
using game.mono.ai;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using pure.utils.memory;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_ChangeThink : SceneActBase
	{
		public int think = -1;

		public ThinkPhase phase;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
			TreeSource<PersonalityRoot> obj = GameObjectUtils.InstanceIdToObject<TreeSource<PersonalityRoot>>(think);
			if (!obj)
			{
				GlobalLogger.Error($"no think tree found by id ={think}");
				return;
			}
			input.host.thinkCollection.Change(phase, obj);
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
