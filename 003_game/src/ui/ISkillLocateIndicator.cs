/*
 * Indicator object placed from a position and a location, with an aborting flag, and able to be
 * reset.
 */
using UnityEngine;

namespace game.ui
{
	public interface ISkillLocateIndicator
	{
		GameObject gameObject { get; }

		void SetPosition(Vector3 position, Vector3 location, bool aborting);

		void Reset();
	}
}
