/*
 * Runs a summon's fire-fx branch and, once that tree completes, hands the entity over to its
 * real-time state machine.
 */
using game.ai.firefx;
using game.mono.data.npc;
using pure.stateMachine.machine;

namespace game.ai.entity
{
	/// <summary>
	/// 行为树入口 切换至real-time-machine
	/// </summary>
	internal sealed class Aux_SummonEnter : Aux_FxBranchRunner
	{
		
		public Aux_SummonEnter(FireFxAct_Summon src,FireFxRoot root, CpxController cpx,IModelEntity owner):base(root,src)
		{
			_source = src;
			_cpx    = cpx;
			_owner = owner;
			onTreeComplete = on_done;
		}
		
		private void on_done(IModelEntity e)
		{
			e.runtimeController.ChangeSource(_cpx);
			// The duration is added to the entity's current time, and a symbiosis link to the
			// owner is attached only when the source asks for it.
			if (_source.duration > 0) e.Attach(new Aux_NpcLife(_source.duration + e.time.time));
			if (_source.symbiosis) e.Attach(new Aux_SummonSymbiosis(_owner));
		}

		private readonly FireFxAct_Summon _source;
		private readonly CpxController    _cpx;
		private readonly IModelEntity _owner;
	}
}
