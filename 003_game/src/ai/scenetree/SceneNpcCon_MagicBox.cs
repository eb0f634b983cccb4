/*
 * Keeps a magic-box NPC's appearance in step with whether Lua says the box can be opened. OnStart
 * hands the host and its `NpcFuncMagicBox_Dll` extra data to the context. Every update then polls
 * the Lua `callRedpoint` function, at most once per time unit of `input.now`. All instances share
 * that function through the static `call`, which is fetched from BridgeDataManager once Lua is
 * inited. When the answer changes, true plays the box's rebirth effect and false sets the animator
 * dead flag. The action never finishes on its own.
 */
using UnityEngine;
using game.ai.entity;
using game.mono.data.npc;
using XLua;
using pure.lua;
using pure.behavior;
using pure.database.tree;
using pure.utils.animation;

namespace game.ai.scenetree
{
	/// <summary>
	/// 魔法宝箱表演
	/// </summary>
	public sealed class SceneNpcCon_MagicBox : SceneActBase
	{
		class Context : BTContext
		{
			NpcFuncMagicBox_Dll _box;
			/// <summary>
			/// Starts at 0, so polling begins once `now` reaches 1. Example: after a poll at 10.0,
			/// an update at 10.4 returns early and one at 11.0 polls again.
			/// </summary>
			double _prevTime;
			private IModelEntity _entity;
			/// <summary>
			/// Starts true, so a first answer of true changes nothing. Only a first false plays the
			/// dead animation.
			/// </summary>
			private bool _canOpen = true;
			internal void Start(IModelEntity en, NpcFuncMagicBox_Dll set)
			{
				_box = set;
				_entity = en;
			}

			internal void Update(double now)
			{
				if(_box == null || now - _prevTime < 1) {
					return;
				}
				_prevTime = now;
				// Fetched lazily and cached in the static field. Until Lua is inited, each
				// throttled update tries again.
				if(call == null && LuaManager.inited) {
					LuaManager.TryGet("BridgeDataManager", out var tb);
					call = tb.Get<LuaFunction>("callRedpoint");
				}
				if(call == null) {
					return;
				}
				var canOpen = call.Func<string, string, int, bool>(RP_MAGIC_BOX, CAN_OPEN, _box.type);
				// Acts only on a change of answer, so the effect or animation fires once per
				// transition rather than once per poll.
				if(canOpen == _canOpen) {
					return;
				}
				_canOpen = canOpen;
				if(canOpen) {
					_box.rebirth.Play(_entity);
				}else {
					new AnimatorSetJob().SetBool(_entity, AnimatorType.IsDead, true);
				}
			}
		}

		const string RP_MAGIC_BOX = "redpoint_magicbox";

		const string CAN_OPEN = "canOpen";

		static LuaFunction call;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			ctx.status = CompStatus.RUNING;
			// If the host is not an `Aux_Npc` or has no box data, the context is never started,
			// but the status is already running.
			if(input.host.data is not Aux_Npc npc) {
				return;
			}
			var set = npc.GetExtraData<NpcFuncMagicBox_Dll>();
			if(!set) {
				return;
			}
			ctx.Start(input.host, set);
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			ctx.Update(input.now);
			// Always Running; a parent node has to end this action.
			return BehaviorStatus.Running;
		}
	}
}
