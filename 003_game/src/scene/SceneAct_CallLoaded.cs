/*
 * Lets the scene state machine announce that a scene has finished loading. OnStart tells
 * SceneManager first, then raises the Loaded event on the scene entity, and marks its RpxZero
 * context COMPLETE in the same call.
 */
#region

using game.lua;
using game.manager;
using pure.database.tree;
using pure.lua;
using pure.stateMachine.core;
using pure.stateMachine.machine;

#endregion

namespace game.scene
{
	public class SceneAct_CallLoaded : CpxAction
	{
		
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			var scene = input.GetEntity<SceneEntity>()!;
			scene.Print("SceneAct_CallLoaded OnStart");
			SceneManager.CallSceneLoaded();
			scene.Invoke(SceneEventType.Loaded);
			GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			return pure.behavior.BehaviorStatus.Running;
		}
	}
}
