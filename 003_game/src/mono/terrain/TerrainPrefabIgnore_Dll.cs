/*
 * Declares an empty component with no fields or behavior; attaching it only marks a GameObject.
 */
namespace game.mono.terrain
{
	using pure.database;
	using pure.steer;
	using UnityEngine;
	using UnityEngine.Rendering;
	using UnityEngine.SceneManagement;

	public abstract class TerrainPrefabIgnore_Dll : MonoBehaviour
	{

	}
} // namespace game.mono.terrain
