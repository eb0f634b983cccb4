/*
 * Keeps a MeshCollider matching an animated skinned mesh. On enable it takes the collider's
 * existing mesh, or else creates an unsaved runtime mesh that it then owns, and it sets the
 * object's layer. Every interval frames, LateUpdate bakes the first SkinnedMeshRenderer found
 * under the source object into that mesh. It then copies the renderer's transform onto this
 * object, since the baked vertices are in the renderer's local space.
 */
using pure.refactor;
using UnityEngine;
using UnityEngine.Serialization;

namespace game.mono.fx
{
	[RequireComponent(typeof(MeshCollider))]
	[ExecuteInEditMode]
	public abstract class MeshBake_Dll : MonoBehaviour
	{
		[UnityEngine.SerializeField]
		[UnityEngine.Range(1, 100)]
		[PropertyDescriptor("更新帧")]
		private int _inteval = 10;

		/// <summary>
		/// inteval
		/// </summary>
		public int interval {
			get {
				return _inteval;
			}
			set {
				_inteval = value;
			}
		}

		[UnityEngine.SerializeField]
		private int _layer = 31;

		/// <summary>
		/// layer
		/// </summary>
		public int layer {
			get {
				return _layer;
			}
			set {
				_layer = value;
			}
		}

		private MeshCollider _collider;

		private int _framecount;

		private bool _ownsTarget;

		/// <summary>
		/// OnEnable
		/// </summary>
		protected void OnEnable()
		{
			if (!_collider) {
				_collider = GetComponent<MeshCollider>();
			}

			_target = _collider.sharedMesh;
			if (!_target) {
				_target = new UnityEngine.Mesh {
					name = "__RUNTIME_MESH_BAKE__"
				};
				_collider.sharedMesh = _target;
				_target.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
				_ownsTarget = true;
			}

			gameObject.layer = _layer;
		}

		private Mesh _target;

		[UnityEngine.SerializeField]
		[PropertyDescriptor("渲染模型")]
		private GameObject _source;

		/// <summary>
		/// LateUpdate
		/// </summary>
		protected void LateUpdate()
		{
			if (!_source) {
				return;
			}

			// With a value of 10, baking happens on this component's frames 0, 10, 20 and so on.
			if (_framecount++ % _inteval != 0) {
				return;
			}

			var body = _source.GetComponentInChildren<UnityEngine.SkinnedMeshRenderer>();
			if (!body) {
				return;
			}

			body.BakeMesh(_target);
			// Clearing and then reassigning the mesh makes the collider pick up the rebaked
			// vertices.
			_collider.sharedMesh = null;
			_collider.sharedMesh = _target;
			var t = body.transform;
			transform.position = t.position;
			transform.rotation = t.rotation;
			transform.localScale = t.localScale;
		}

		protected void OnDestroy()
		{
			if (_collider) {
				_collider.sharedMesh = null;
			}
			// Only the mesh created in OnEnable is destroyed; a mesh that was already on the
			// collider is left alone.
			if (_ownsTarget) {
				DestroyImmediate(_target);
			}
		}
	}
}
