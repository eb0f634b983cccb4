/*
 * Ties a summon's life to its owner: once the owner dies or is disposed, the summon plays its
 * vanish tree or is marked for disposal.
 */
using game.mono.data;
using pure.stateMachine;
using pure.ticker;

namespace game.ai.entity
{
	/// <summary>
	/// 召唤物共生 owner属性变化 召唤物跟随
	/// </summary>
	public class Aux_SummonSymbiosis : IAuxInternalTick
	{
		public Aux_SummonSymbiosis(IModelEntity owner) { _owner = owner; }

		void IAuxiliary.SetEntity(IEntity entity) { _entity = (IModelEntity) entity; }

		void IAuxiliary.Enter() { }

		void IAuxiliary.Exit() { }

		void ITicker.Tick(double now) {
			// A null owner never triggers the exit.
			if (_owner == null) return; 
			if (_owner.mode == ActionMode.Dead ||_owner.isDisposed)
			{
				quit();
			}
		}

		private void quit() {
			// The flag makes the exit run once, so the scene tree is not attached again on later
			// ticks.
			if (_quitting) return;
			_quitting = true;
			if (_entity.actionCollection.TryGet(ActionType.BecomeInVisible, out var bv)) {
				_entity.mode = ActionMode.InActivate;
				_entity.Attach(new scenetree.Aux_SceneTreeRunner(bv.root));
			} else _entity.MarkWillDispose();
		}

		private readonly IModelEntity _owner;
		private          IModelEntity _entity;
		private          bool         _quitting;
	}
}
