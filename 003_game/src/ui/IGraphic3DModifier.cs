/*
 * Hook applied to a Graphic3D together with a GameObject.
 */
using UnityEngine;

namespace game.ui
{
	public interface IGraphic3DModifier
	{
		void Modify(Graphic3D g, GameObject m);
	}
}
