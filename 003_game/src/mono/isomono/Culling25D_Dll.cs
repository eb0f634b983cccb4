/*
 * Swaps this area's material for a copy whose shader depends on the main camera's rendering mode.
 * This happens at startup and again on each quality level change. init caches the components and
 * records the renderer's original shared material before any swap, and the coroutine then waits
 * for a main camera before choosing the shader. The static quality event is unsubscribed in
 * OnDestroy.
 */
namespace game.mono.isomono
{
	using game.manager;
	using game.mono.area;
	using game.mono.isometric;
	using game.scene;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.Rendering;

	[RequireComponent(typeof(EventArea_Dll), typeof(MeshFilter), typeof(MeshRenderer))]
	public abstract class Culling25D_Dll : MonoBehaviour
	{
		public int									startIndex;
		public enum Axis
		{
			Horizontal,
			Vertical
		}
		public Axis axis = Axis.Vertical;
		[SerializeField]
		private Mesh								_mesh;
		[SerializeField]
		private Shader								_shader;
		public float offY = 4;

		private EventArea_Dll						_area;
		private MeshFilter							_filter;
		private MeshRenderer						_renderer;
		private Material							_sourceMat;
		private Material							_currentMat;

		protected void Awake()
		{
			init();
			StartCoroutine(replace_shader());
			// Removing before adding leaves exactly one subscription even if Awake runs twice on
			// the same instance.
			SceneManager.onQualityLevelChange -= on_quality_change;
			SceneManager.onQualityLevelChange += on_quality_change;
		}
		private void on_quality_change(int lv)
		{
			StartCoroutine(replace_shader());
		}
		private void init()
		{
			if(!_area)
			{
				_area = GetComponent<EventArea_Dll>();
			}
			if(!_filter)
			{
				_filter = GetComponent<MeshFilter>();
				// The mesh and the source material are captured only on the first lookup, so
				// _sourceMat is the material from before any replacement.
				_filter.sharedMesh = _mesh;
			}
			if(!_renderer)
			{
				_renderer = GetComponent<MeshRenderer>();
				_sourceMat = _renderer.sharedMaterial;
			}
			if(!_shader)
			{
				_shader = Shader.Find("Pure/Isometric/IsoCullBlock");
			}
		}
		private IEnumerator replace_shader()
		{
			if(!Application.isPlaying)
			{
				yield break;
			}
			// Polls once per frame until the scene has a main camera.
			while(!SceneCenter.mainCamera)
			{
				yield return null;
			}
			IsoRenderQueue_Dll queue = SceneCenter.mainCamera.GetComponent<IsoRenderQueue_Dll>();
			// The culling shader is used only when the camera has an IsoRenderQueue_Dll with
			// rawTextureRendering set. Otherwise the source shader is restored.
			Shader shader = queue && queue.rawTextureRendering ? _shader : _sourceMat.shader;
			if(!_currentMat)
			{
				_currentMat = new Material(_sourceMat)
				{
					name = "__CULL_REPLACE_MATERIAL__",
					hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild,
				};
			}
			_currentMat.shader = shader;
			// Copies the source render queue so the swapped material draws at the original queue
			// position.
			_currentMat.renderQueue = _sourceMat.renderQueue;
			_renderer.material = _currentMat;
		}
		protected void OnDestroy()
		{
			SceneManager.onQualityLevelChange -= on_quality_change;
			if(_currentMat)
			{
				GameObject.DestroyImmediate(_currentMat);
			}
		}
	} // class Culling25D_Dll
} // namespace game.mono.isomono
