/*
 * Switches the host's gravity, geometry, RVO avoidance and collision settings, each one only when
 * its `PhysicMode` bit is set in `action`. The action succeeds at once.
 */
using pure.behavior;
using pure.database.tree;
using pure.physic;

namespace game.ai.scenetree
{
	public sealed class SceneAct_SetRvo : SceneActBase
	{
		public PhysicMode action;
		public bool useGravity;
		public bool useGeometry;
		public bool useRvo;
		public bool useCollide;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var context = GetContext<DefaultContext>(input);
			// The status is read into a local, edited, and assigned back whole at the end, which
			// also works if `physicStatus` is a value type.
			var status = input.host.physicStatus;
			// Bits are tested through int casts. An `action` with none of these bits writes back
			// the status unchanged.
			if(((int)action & (int)PhysicMode.UseGravity) != 0)
			{
				status.useGravity = useGravity;
			}
			if (((int)action & (int)PhysicMode.UseGeometry) != 0) {
				status.useGeometry = useGeometry;
			}
			if (((int)action & (int)PhysicMode.UseRvo) != 0) {
				status.useRvo = useRvo;
			}
			if (((int)action & (int)PhysicMode.UseCollide) != 0) {
				status.useCollide = useCollide;
			}
			input.host.physicStatus = status;
			context.status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
