/*
 * Casts a projected shadow. The attached camera draws the shadowSource layers with a replacement
 * shader into a screen-sized texture, and the attached projector throws that texture onto the
 * shadowCast layers. Before each camera render, OnPreRender creates the texture if needed, places
 * the camera at a point ahead of mainCamera, fits an orthographic view around a box of boundSize
 * there, and copies that view onto the projector so both match. Enabling registers the component
 * as the scene's shadow projector; disabling unregisters it and frees the texture.
 */
using System;
using game.manager;
using UnityEngine;
using Object = UnityEngine.Object;


namespace game.mono.shadow
{
	[RequireComponent(typeof(Projector), typeof(Camera))]
	public abstract class ShadowProjector_Dll : MonoBehaviour
	{
		public bool rendering = true;

		public float maxFarplane = 10;
		// the distance between camera and bound center
		public float distanceToCamera = 10f;
		// the size of shadow caster's bounds
		// define shadow camera's orthographic size to cover the scope of shadow caster
		public Vector3 boundSize = new Vector3(25,8,25);
		public Camera mainCamera;
		public Material material;

		// shadow settings
		public int shadowSource = (1 << 15) | (1 << 16);
		public int shadowCast = 1 << 8;
		public float blur = 1f;
		public float factor = 0.5f;

		[NonSerialized] Camera _camera;
		[NonSerialized] RenderTexture _rrt;
		[NonSerialized] Projector _projector;

		/// <summary>
		/// Scratch buffer for the eight box corners in shadow camera space.
		/// </summary>
		private Vector3[] _vs = new Vector3[8];

		[NonSerialized] Material _mat;

		/// <summary>
		/// Awake and OnEnable both call this, and each half runs only while its field is unset. The
		/// replacement shader draws only objects whose shader carries a RenderTarget tag.
		/// </summary>
		private void ensure_shadow()
		{
			if (!_camera) {
				_camera = GetComponent<Camera>();
				_camera.clearFlags = CameraClearFlags.SolidColor;
				_camera.backgroundColor = new Color(0, 0, 0, 0);

				var shader = Shader.Find("Pure/Shadow/SimpleRender");
				_camera.SetReplacementShader(shader, "RenderTarget");
				_camera.cullingMask = this.shadowSource;
			}

			if (!_projector) {
				_projector = GetComponent<Projector>();
				// The projector lands only on the shadowCast layers. With shadowCast = 1 << 8,
				// every bit except bit 8 is ignored.
				_projector.ignoreLayers = ~(this.shadowCast);

				if (material) {
					_mat = new Material(material);
					_projector.material = _mat;
				}

				// blur and factor go to the copied material when one was given, otherwise to the
				// projector's own material.
				var mat = _projector.material;
				mat.SetFloat("_BlurWidth", blur);
				mat.SetFloat("_ShadowFactor", factor);
			}
		}


		protected void Awake()
		{
			ensure_shadow();
		}


		protected void OnEnable()
		{
			SceneCenter.shadowProjector = this;
			ensure_shadow();
		}

		protected void OnPreRender()
		{
			if (!_camera || !_projector) {
				return;
			}

			// The fitted view has to be computed before copy_project_args, so the projector
			// matches this frame's camera.
			make_rrt();
			calc_project_camera();
			copy_project_args();
		}

		protected void OnDestroy()
		{
			if (_mat) {
				pure.utils.memory.GameObjectUtils.DestroyImmediate(_mat);
				_mat = null;
			}
		}

		private void copy_project_args()
		{
			_projector.aspectRatio = this._camera.aspect;
			_projector.orthographicSize = this._camera.orthographicSize;
			_projector.nearClipPlane = this._camera.nearClipPlane;
			_projector.farClipPlane = this._camera.farClipPlane;
		}

		protected void OnDisable()
		{
			if (SceneCenter.shadowProjector == this) {
				SceneCenter.shadowProjector = null;
			}

			clear_rrt();
		}

		private void make_rrt()
		{
			if (this._rrt) {
				return;
			}

			var width = Screen.width;
			var height = Screen.height;
			// A zero-sized screen leaves _rrt null, so the next OnPreRender tries again.
			if (width <= 0 || height <= 0) {
				return;
			}

			this._rrt = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32) {
				filterMode = FilterMode.Bilinear,
				wrapMode = TextureWrapMode.Clamp
			};
			this._camera.targetTexture = _rrt;
			// The projector's material reads the shadow camera's output as _ShadowTex.
			this._projector.material.SetTexture("_ShadowTex", _rrt);
		}

		private void clear_rrt()
		{
			if (_rrt) {
				this._camera.targetTexture = null;
				pure.utils.memory.GameObjectUtils.DestroyImmediate(_rrt);
				_rrt = null;
			}
		}

		private void calc_project_camera()
		{
			if (!this.mainCamera) {
				return;
			}

			// calc pivot position
			var pos = Vector3.forward * this.distanceToCamera;
			pos = this.mainCamera.transform.localToWorldMatrix.MultiplyPoint(pos);
			var target_bound = new Bounds(pos, boundSize);

			// Only the position moves. The shadow camera keeps its own rotation, and the box
			// corners are taken into its local space.
			this._camera.transform.position = pos;
			var matrix = _camera.transform.worldToLocalMatrix;
			this._vs[0] = matrix.MultiplyPoint(new Vector3(target_bound.min.x, target_bound.max.y, target_bound.min.z));
			this._vs[1] = matrix.MultiplyPoint(new Vector3(target_bound.max.x, target_bound.max.y, target_bound.min.z));
			this._vs[2] = matrix.MultiplyPoint(new Vector3(target_bound.max.x, target_bound.min.y, target_bound.min.z));
			this._vs[3] = matrix.MultiplyPoint(new Vector3(target_bound.min.x, target_bound.min.y, target_bound.min.z));

			this._vs[4] = matrix.MultiplyPoint(new Vector3(target_bound.min.x, target_bound.max.y, target_bound.max.z));
			this._vs[5] = matrix.MultiplyPoint(new Vector3(target_bound.max.x, target_bound.max.y, target_bound.max.z));
			this._vs[6] = matrix.MultiplyPoint(new Vector3(target_bound.max.x, target_bound.min.y, target_bound.max.z));
			this._vs[7] = matrix.MultiplyPoint(new Vector3(target_bound.min.x, target_bound.min.y, target_bound.max.z));


			adjust_light(_camera, this._vs);
		}

		/// <summary>
		/// Fits the orthographic view to the corners: the half height is the largest y, the aspect
		/// is the largest x over the largest y, and the far plane is the largest z. With boundSize
		/// (25,8,25) and an unrotated camera, this gives size 4, aspect 12.5/4 = 3.125, a back-off
		/// of 12.5 and a far plane of 25.
		/// </summary>
		private static void adjust_light(Camera light, Vector3[] vs)
		{
			var max_x = float.MinValue;
			var max_y = float.MinValue;
			var max_z = float.MinValue;
			var min_z = float.MaxValue;
			for (var i = 0; i < 8; i++) {
				var v = vs[i];

				max_x = Mathf.Max(max_x, v.x);
				max_y = Mathf.Max(max_y, v.y);

				if (v.z > max_z) {
					max_z = v.z;
				}

				if (v.z < min_z) {
					min_z = v.z;
				}
			}

			// When part of the box lies behind the camera, the camera backs off along its forward
			// axis by that depth and the depth range grows to match. This keeps the whole box
			// between the near plane at 0 and the far plane.
			if (min_z < 0) {
				light.transform.position += -light.transform.forward.normalized * Mathf.Abs(min_z);
				max_z -= min_z;
			}

			light.orthographic = true;
			light.aspect = max_x / max_y;
			light.orthographicSize = max_y;
			light.nearClipPlane = 0;
			light.farClipPlane = Mathf.Abs(max_z);
		}
	}
}
