/*
 * Counts the entities in EntityManager that stand on a nav layer and compares that count with
 * `count` using `compare`. An entity counts when its navLayer equals `layer`, its entity type
 * shares a bit with `entityType`, it is not one of the exclude targets resolved from the host, and
 * its mode is neither InActivate nor Dead. When the comparison holds the action succeeds.
 * Otherwise it fails, or, with `untilSuccess`, stays Running and counts again every update.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.utils.enumeration;
using game.manager;
using vo = pure.utils.memory;
using pure.utils.mathTools;
using pure.stateMachine;

namespace game.ai.scenetree
{
	public sealed class SceneAct_CountOnNavLayer : SceneActBase
	{
		class Context : BTContext
		{
		}

		public int layer;
		public ValueCompareType compare;
		public int count;
		/// <summary>
		/// Used as a bit mask, so a value of 0 matches no entity.
		/// </summary>
		public EntityType entityType;
		public TargetObject[] excludeList;
		public bool untilSuccess;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			GetContext<Context>(input).status = CompStatus.RUNING;
		}

		/// <summary>
		/// Resolves every exclude target from the host for each candidate entity, so an update
		/// costs about entities times list length. `excludeList` must not be null.
		/// </summary>
		private bool is_execlude(IModelEntity host, IEntity en)
		{
			for (int i = 0; i < excludeList.Length; i++)
			{
				var item = excludeList[i];
				if (item.TryGet<IModelEntity>(host, out var targ) && targ == en)
				{
					return true;
				}
			}
			return false;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			var context = GetContext<Context>(input);
			if (context.status == CompStatus.RUNING)
			{
				if (is_success(input.host))
				{
					context.status = CompStatus.COMPLETE;
				}
				else if (!untilSuccess)
				{
					context.status = CompStatus.FAILURE;
				}
			}
			return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : context.status == CompStatus.FAILURE ? BehaviorStatus.Failure : BehaviorStatus.Running;
		}

		bool is_success(IModelEntity en)
		{
			int matched = 0;
			// The `using` block disposes the temporary list after counting, even if the loop
			// throws.
			using (var temp = new vo::RecycleListVO<IModelEntity>())
			{
				var tempList = temp.list;
				// Fills the list with the manager's entities, then counts them in a single pass.
				EntityManager.ToArray(tempList);
				for (int i = 0; i < tempList.Count; i++)
				{
					var item = tempList[i];
					if (item.navLayer == layer
						&& ((item.entityType & entityType) != 0)
						&& !is_execlude(en, item)
						&& item.mode != mono.data.ActionMode.InActivate && item.mode != mono.data.ActionMode.Dead
					)
					{
						matched++;
					}
				}
			}
			// Example: with `count` 3 and three matching entities, the action succeeds only if
			// `compare` accepts equality.
			return FloatMathExtensions.Compare(matched, count, compare);
		}
	}
}
