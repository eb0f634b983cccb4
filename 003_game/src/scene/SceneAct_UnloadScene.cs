/*
 * Unloads the main scene and then the extra scene of the load data, waiting for each async unload
 * before the next. The scene's bundles are removed only after both are gone.
 */
#region

using System.Collections;
using pure.stateMachine.machine;
using UnityEngine;
using UnityEngine.SceneManagement;

#endregion

namespace game.scene
{
	public class SceneAct_UnloadScene : CpxAction
	{
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			input.GetEntity<SceneEntity>()!.Print("SceneAct_UnloadScene OnStart");
			GetContext<RpxProgress>(input).Start(process(input));
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			return GetContext<RpxProgress>(input).MoveNext();
		}

		private static IEnumerator process(CpxInput input)
		{
			var scene = input.GetEntity<SceneEntity>()!;
			var ld = scene.loadData;
			AsyncOperation? o;
			if (!string.IsNullOrEmpty(ld.scene))
			{
				o = get_unloader(ld.scene!);
				// o is null when the scene was not loaded, so the pattern check skips the wait.
				while (o is { isDone: false })
				{
					yield return null;
				}
			}
			if (!string.IsNullOrEmpty(ld.extra))
			{
				o = get_unloader(ld.extra!);
				while (o is { isDone: false })
				{
					yield return null;
				}
			}
			scene.RemoveBundles();
		}

		private static AsyncOperation? get_unloader(string? file)
		{
			// Looks the scene up by path; a scene that is not loaded yields null rather than an
			// operation.
			var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByPath(file);
			AsyncOperation? o = null;
			if (scene.isLoaded)
			{
				o = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);
			}
			return o;
		}
	}
}
