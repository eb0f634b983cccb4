/*
 * Starts and stops an action on a portrait model placed under a world transform.
 */
using UnityEngine;

namespace game.ui
{
	public interface IPortraitAct
	{
		void StartAction(GameObject model, Transform world);

		void StopAction();

		void Dispose();
	}
}
