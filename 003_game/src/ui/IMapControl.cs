/*
 * Ticked map controller that takes an offset and a camera rotation and is told when the scene
 * changes.
 */
using pure.ticker;
using UnityEngine;

namespace game.ui
{
	public interface IMapControl : ITicker
	{
		Vector2 offset { set; }

		float cameraRotate { set; }

		void OnSceneChange();
	}
}
