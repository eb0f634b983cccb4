/*
 * Builds a per-object copy of a plane material and places the plane in depth to suit its parent
 * renderer group. On enable it fills in missing component references, puts the serialized mesh on
 * the filter, creates and configures the material copy, and then shifts z from the current height.
 * Later enables reuse the existing copy. The copy is destroyed with the component.
 */
namespace game.mono.isomono
{
	using game.mono.area;
	using UnityEngine;

	[ExecuteInEditMode()]
	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public abstract class AreaPlaneRenderer_Dll : MonoBehaviour
	{
		[SerializeField] private MeshFilter				_filter;
		[SerializeField] private MeshRenderer				_renderer;
		[SerializeField] private EventArea_Dll				_eventArea;
		[SerializeField] private Material					_material;
		[SerializeField] private bool						_enableTransformUV;
		[SerializeField] private Vector2					_offset								= Vector2.zero;
		[SerializeField] private Vector2					_scale								= Vector2.one;
		[SerializeField] private Color						_color								= Color.white;
		[SerializeField] private Vector2					_pivot								= Vector2.one * 0.5F;
		[SerializeField] private Vector2					_speed								= Vector2.zero;
		[SerializeField][Range(0, 360)] private float		_rotate;
		[SerializeField] private Mesh						_mesh;
		private Material									_runtimeMaterial;
		[SerializeField] private bool						_distort;
		[SerializeField] private float						_noiseTime							= 4;
		[SerializeField][Range(0, 1)] private float			_noiseStrength						= 1;
		[SerializeField] private Texture2D					_noiseTex;

		protected void OnEnable()
		{
			// Serialized references win, and a lookup on this GameObject is made only when the
			// field is empty.
			if(!_filter)
			{
				_filter = GetComponent<MeshFilter>();
			}
			if(!_renderer)
			{
				_renderer = GetComponent<MeshRenderer>();
			}
			if(!_eventArea)
			{
				_eventArea = GetComponent<EventArea_Dll>();
			}
			// The serialized mesh replaces whatever the filter holds, even when it is null.
			_filter.sharedMesh = _mesh;
			update_material();
			update_position();
		}
		private void update_material()
		{
			if(!_material)
			{
				return;
			}
			// The copy is made only once, so inspector values are read at first creation, and
			// later calls leave the copy unchanged until it is destroyed.
			if(_runtimeMaterial)
			{
				return;
			}
			_runtimeMaterial = new Material(_material)
			{
				name = name + "__RUNTIME_PLANE__",
			};
			_runtimeMaterial.SetColor("_TintColor", _color);
			if(_enableTransformUV)
			{
				_runtimeMaterial.SetFloat("_Rotate", _rotate);
				// Packs two settings into one vector: xy holds the offset and zw holds the scale.
				// The pivot and speed are packed into _Pivot the same way.
				_runtimeMaterial.SetVector("_Offset", new Vector4(_offset.x, _offset.y, _scale.x, _scale.y));
				_runtimeMaterial.SetVector("_Pivot", new Vector4(_pivot.x, _pivot.y, _speed.x, _speed.y));
				_runtimeMaterial.EnableKeyword("TRANSFER_UV");
			}
			else
			{
				_runtimeMaterial.DisableKeyword("TRANSFER_UV");
			}
			if(_distort)
			{
				_runtimeMaterial.EnableKeyword("PLANE_DISTORT");
				// x carries the noise time and y the strength, and zw stay zero.
				_runtimeMaterial.SetVector("_DistortStrength", new Vector4(_noiseTime, _noiseStrength));
				_runtimeMaterial.SetTexture("_NoiseTex", _noiseTex);
			}
			else
			{
				_runtimeMaterial.DisableKeyword("PLANE_DISTORT");
			}
			// Keeps the generated material out of saved scenes and builds, so it lives only in
			// memory.
			_runtimeMaterial.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
			if(_renderer)
			{
				_renderer.material = _runtimeMaterial;
			}
		}
		private void update_position()
		{
			AreaRendererGroup_Dll group = GetComponentInParent<AreaRendererGroup_Dll>();
			if(!group)
			{
				return;
			}
			// The ratio axis.y / axis.z equals height / distance whatever the normalization, so a
			// finite result needs nonzero height and distance. For example, height 3, distance 4
			// and y 6 give z = -6 / 0.75 = -8.
			Vector3 axis = new Vector3(0, group.data.height, group.data.distance).normalized;
			Vector3 position = transform.position;
			position.z = -position.y / (axis.y / axis.z);
			transform.position = position;
		}
		private void rebuild()
		{
			if(!_eventArea)
			{
				return;
			}
			// An existing mesh is reused only when its name starts with this object's name, which
			// marks it as one generated here. Any other mesh is left untouched and a new one is
			// created.
			if(!_mesh || !_mesh.name.StartsWith(name))
			{
				_mesh = new Mesh()
				{
					name = name + "__AREA_PLANE_RUNTIME_MESH__"
				};
			}
			_mesh = _eventArea.CreateMesh(_mesh);
			if(_filter)
			{
				_filter.sharedMesh = _mesh;
			}
		}
		private void destory_material()
		{
			if(_runtimeMaterial)
			{
				// DestroyImmediate also works outside play mode, which matters because the
				// component runs in the editor.
				GameObject.DestroyImmediate(_runtimeMaterial);
				_runtimeMaterial = null;
			}
		}
		protected void OnDestroy()
		{
			destory_material();
		}
	} // class AreaPlaneRenderer_Dll
} // namespace game.mono.isomono
