/*
 * Hides the transition panel opened earlier and waits out its fade, then disposes the loading
 * progress bar. Without a transition panel it ends at once.
 */
#region

using System.Collections;
using game.mediator;
using pure.database.tree;
using pure.stateMachine.machine;

#endregion

namespace game.scene
{
	public class SceneAct_TransitionHide : CpxAction
	{
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			input.GetEntity<SceneEntity>()!.Print("SceneAct_TransitionHide OnStart");
			GetContext<RpxProgress>(input).Start(process(input));
		}

		private static IEnumerator process(CpxInput input)
		{
			var scene = input.GetEntity<SceneEntity>()!;
			var ld = scene.loadData!;
			var panel = ld.transitionPanel;
			if (panel == null)
			{
				yield break;
			}
			panel.Hide(null);
			while (panel.fading)
			{
				yield return null;
			}
			if (ld.progressBar != null)
			{
				ld.progressBar.Dispose();
				// Clearing through the setter also removes the load data from the old bar.
				ld.progressBar = null;
			}
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			return GetContext<RpxProgress>(input).MoveNext();
		}
	}
}
