/*
 * Stores the host's current position as its birth point when the host data is an `Aux_Npc`, and
 * succeeds on its first update either way. `SceneNpc_PatrolRange` later centres its wandering on
 * that point.
 */
using pure.database.tree;
using pure.behavior;
using pure.stateMachine;
using game.ai.entity;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_SetBirthPlace : SceneActBase
	{
		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<DefaultContext>(input);
			var npc = input.host.data as Aux_Npc;
			if (npc != null) {
				// Hosts of other data types are left unchanged and the action still succeeds.
				npc.SetBirthPoint(input.host.position);
			}
			ctx.status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return GetContext<DefaultContext>(input).status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
		}
	}
}
