/*
 * Places the host at its birth point with MoveTo when its data is an Aux_Npc, and leaves other
 * hosts where they are. Status is set to Success in OnStart regardless, so OnUpdate returns
 * Success on its first call.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine;
using pure.utils.debug;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_MoveToBirthPlace : SceneActBase
	{
		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			DefaultContext context = GetContext<DefaultContext>(input);
			Aux_Npc npc = input.host.data as Aux_Npc;
			if (npc != null)
			{
				input.host.MoveTo(npc.birthPoint);
			}

			context.status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			if (GetContext<DefaultContext>(input).status != CompStatus.COMPLETE)
			{
				return BehaviorStatus.Running;
			}
			return BehaviorStatus.Success;
		}
	}
}
