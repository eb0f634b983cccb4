/*
 * Shared base for camera image effects. It caches the attached camera on enable, builds the effect
 * material from shader the first time material is read, and destroys that material when the
 * component is destroyed.
 */
using UnityEngine;


namespace game.mono.screen
{
	[RequireComponent(typeof(Camera))]
	public abstract class PostFxBase : MonoBehaviour
	{
		public Shader shader;

		private Material _material;

		public Material material
		{
			get { return this._material ?? (_material = GenerateMaterial(shader)); }
		}

		protected Camera renderCamera
		{
			get;
			private set;
		}

		protected virtual void OnEnable()
		{
			this.renderCamera = GetComponent<Camera>();
		}

		/// <summary>
		/// Returns null for a missing or unsupported shader, so material stays null and is rebuilt
		/// on a later read.
		/// </summary>
		protected static Material GenerateMaterial(Shader sh)
		{
			if (!sh || !sh.isSupported) {
				return null;
			}

			var m = new Material(sh) {hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild};
			return m ? m : null;
		}

		protected virtual void OnDestroy()
		{
			if (_material) {
				DestroyImmediate(_material);
			}

			this._material = null;
		}
	}
}
