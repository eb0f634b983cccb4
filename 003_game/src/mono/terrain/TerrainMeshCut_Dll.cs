/*
 * Holds inspector data only: a source mesh filter, a child display flag, a scene size defaulting
 * to 256 by 256, and a grid size of 16.
 */
namespace game.mono.terrain
{
	using pure.database;
	using pure.steer;
	using UnityEngine;
	using UnityEngine.Rendering;
	using UnityEngine.SceneManagement;

	public abstract class TerrainMeshCut_Dll : MonoBehaviour
	{
		public bool						displayChild;
		public MeshFilter				source;
		public Vector2Int				sceneSize							= new Vector2Int(256, 256);
		public float					gridSize							= 16F;
	}
} // namespace game.mono.terrain
