/*
 * Holds shadow settings only: a plane prefab, a plane or projection mode, and a plane scale
 * reached through plain properties.
 */
namespace game.mono.shadow
{
	using pure;
	using UnityEngine;

	public abstract class FbxShadow_Dll : MonoBehaviour
	{
		public GameObject							planePrefab;
		public enum ShaderMode
		{
			Plane,
			Projection,
		}	
		[SerializeField]
		private ShaderMode							_shadowMode;
		public ShaderMode shaderMode
		{
			get
			{
				return _shadowMode;
			}
			set
			{
				_shadowMode = value;
			}
		}
		/// <summary>
		/// Not serialized, so every instance starts at 1.2.
		/// </summary>
		private float								_planeScale							= 1.2F;
		public float planeScale
		{
			get
			{
				return _planeScale;
			}
			set
			{
				_planeScale = value;
			}
		}
	} // class FbxShadow_Dll
} // namespace game.mono.shadow
