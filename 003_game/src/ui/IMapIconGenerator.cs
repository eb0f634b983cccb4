/*
 * Creates map icons for scene objects and decides their visibility per map size.
 */
using game.ai.entity;
using UnityEngine;

namespace game.ui
{
	public interface IMapIconGenerator
	{
		IMapIcon Create(MapContainer_Dll map, ISceneObject en);

		bool Visible(ISceneObject self, MapSize size, Vector3 to);
	}
}
