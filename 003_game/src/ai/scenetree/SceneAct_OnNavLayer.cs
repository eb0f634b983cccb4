/*
 * Checks on every update whether a target entity is on a nav layer, or with `isOn` false, whether
 * it is not. A target that cannot be resolved keeps the action Running. A mismatch fails the
 * action unless `untilSuccess` is set, in which case it keeps waiting.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
	public sealed class SceneAct_OnNavLayer : SceneActBase
	{
		public TargetObject target;
		public int layer;
		public bool untilSuccess;
		public bool isOn;

		public int npcId;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			GetContext<DefaultContext>(input).status = CompStatus.RUNING;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<DefaultContext>(input);
			target.TryGet<IModelEntity>(input.host, out var en);
			if(en == null) {
				ctx.status = CompStatus.RUNING;
			}
			else if (en.navLayer == layer == isOn) {
				ctx.status = CompStatus.COMPLETE;
			}
			else {
				ctx.status = untilSuccess ? CompStatus.RUNING : CompStatus.FAILURE;
			}
			return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : ctx.status == CompStatus.FAILURE ? BehaviorStatus.Failure : BehaviorStatus.Running;
		}
	}
}
