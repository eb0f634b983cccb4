/*
 * Makes the host perform a skill through an `AttackRunner` built from the VO that
 * `BridgeSkillUtils` returns for `skill`. In init mode the action skips the cast and succeeds: at
 * start, or on update by disposing a runner already going. Otherwise OnStart fails when no skill
 * VO is returned. OnUpdate ticks the runner until it is Done and then succeeds. Clean disposes a
 * runner that has not finished.
 */
using game.ai.entity;
using game.ai.machine.vo;
using pure.behavior;
using pure.database.tree;
using game.lua;
using game.ai.firefx;
using pure.stateMachine;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_UseSkill : SceneActBase
	{
		class Context : BTContext
		{
			private AttackRunner _runner;
			internal void Start(IModelEntity host, AttackVO vo)
			{

				_runner = new AttackRunner();
				_runner.SetEntity(host).SetVO(vo).Enter();
			}

			/// <summary>
			/// Ticks the runner and returns true while it is still going. Once it reports Done, the
			/// reference is dropped and false is returned, and so is every later call.
			/// </summary>
			internal bool MoveNext(double now)
			{
				if(_runner != null) {
					_runner.Tick(now);
					if (_runner.Done) {
						_runner = null;
					} else {
						return true;
					}
				}
				return false; 
			}

			/// <summary>
			/// Disposes a runner that is still in progress. It is used for the init-mode skip and
			/// by Clean.
			/// </summary>
			internal void Clear() {
				if(_runner != null) {
					_runner.Dispose();
					_runner = null;
				}
			}

			protected override void Clean()
			{
				base.Clean();
				Clear();
			}
		}

		public int skill;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var context = GetContext<Context>(input);
			// In init mode the skill is not looked up or cast at all.
			if(input.mode == ProcessMode.Quick) {
				context.status = CompStatus.COMPLETE;
				return;
			}
			if(BridgeSkillUtils.GetOrCreateTempSkill(skill, out var vo)) {
				context.status = CompStatus.RUNING;
				context.Start(input.host, vo);
			}
			else {
				context.status = CompStatus.FAILURE;
			}
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING) {
				// If the mode switches to init while the skill is running, the attack is cut off
				// and the action reports Success.
				if(input.mode == ProcessMode.Quick) {
					ctx.Clear();
					ctx.status = CompStatus.COMPLETE;
				}
				else if (!ctx.MoveNext(input.now)) {
					ctx.status = CompStatus.COMPLETE;
				}

			}
			// Maps the status: running gives Running, succ gives Success, and anything else (no
			// skill VO) gives Fail.
			return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Failure;
		}
	}
}
