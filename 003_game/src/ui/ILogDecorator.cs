/*
 * Draws the given data onto a GameObject.
 */
using UnityEngine;

namespace game.ui
{
	public interface ILogDecorator
	{
		void Draw(GameObject go, object data);
	}
}
