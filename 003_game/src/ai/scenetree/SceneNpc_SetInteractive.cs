/*
 * Sets the host's interactive and visible flags, each one only when its bit is set in `mode`, and
 * succeeds at once.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_SetInteractive : SceneActBase
	{
		/// <summary>
		/// The values are bits. A mode of 3 writes both flags; a mode of 0 writes neither, and the
		/// two bool fields are then ignored.
		/// </summary>
		[System.Flags]
		public enum Mode
		{
			Visible = 1,
			Interactive = 1 << 1,
		}

		/// <summary>
		/// Chooses which of the two bools below are applied.
		/// </summary>
		public Mode mode;
		public bool interactive;
		public bool visible;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			if ((mode & Mode.Interactive) != 0) {
				input.host.interactive = interactive;
			}

			if ((mode & Mode.Visible) != 0) {
				input.host.visible = visible;
			}

			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
