/*
 * Map icon for a scene object, entered, then updated with the current time and a host, then
 * exited.
 */
using game.ai.entity;
using UnityEngine;

namespace game.ui
{
	public interface IMapIcon
	{
		ISceneObject entity { get; }

		RectTransform rectTransform { get; }

		MapContainer_Dll container { get; }

		bool rotatable { get; }

		void Enter();

		bool UpdateNow(double now, IModelEntity host);

		void Exit();
	}
}
