/*
 * Try-style world and screen conversions for a camera; a false return means the out value should
 * not be used.
 */
using game.cam;
using UnityEngine;

namespace game.ui
{
	public interface IMapCoordinatorRetriever
	{
		bool TryWorldToScreen(ICameraControl cam, Vector3 world, out Vector2 screen);

		bool TryScreenToWorld(ICameraControl cam, Vector2 screen, out Vector3 world);
	}
}
