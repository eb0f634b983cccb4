/*
 * Each time the object is about to be rendered, its camera-space position and world lossy scale go
 * to the material as _Position and _Scale. Reading renderer.material gives this renderer its own
 * material copy, which is destroyed with the component.
 */
using UnityEngine;

namespace pure.scene.asset
{
	/// <remarks>
	///     让自定义的粒子材质能够与缩放结合
	/// </remarks>
	public abstract class ParticleScalar_Dll : MonoBehaviour
	{
		private static readonly int Position = Shader.PropertyToID("_Position");
		private static readonly int Scale = Shader.PropertyToID("_Scale");

		private Renderer _renderer;
		private Material _material;

		protected void Awake()
		{
			_renderer = GetComponent<Renderer>();
		}

		protected void OnDestroy()
		{
			if (_material) Destroy(_material);
		}

		protected void OnWillRenderObject()
		{
			if (_renderer)
			{
				var mat = _material = _renderer.material;
				if (!mat) return;
				// Camera.current is the camera rendering at the moment of this callback.
				var tpos = Camera.current.worldToCameraMatrix.MultiplyPoint(transform.position);
				var tscale = transform.lossyScale;

				mat.SetVector(Position, tpos);
				mat.SetVector(Scale, tscale);
			}
		}
	}
}
