/*
 * Runs the scene start notifications in one step: first the Lua levelLoaded callback if one is
 * set, then SceneManager's start call, then the bridge notification. It then marks the RpxZero
 * context COMPLETE.
 */
#region

using game.lua;
using game.manager;
using pure.database.tree;
using pure.lua;
using pure.stateMachine.machine;
using UnityEngine;

#endregion

namespace game.scene
{
	public class SceneAct_CallStart : CpxAction
	{
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			input.GetEntity<SceneEntity>()!.Print("SceneAct_CallStart OnStart");
			LuaManager.levelLoaded?.Action();
			SceneManager.CallSceneStart();
			BridgeNotify.NotifyStart();
			GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			return pure.behavior.BehaviorStatus.Running;
		}
	}
}
