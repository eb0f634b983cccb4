/*
 * Spawns a pooled prefab under a model bone and applies a local position, rotation and scale to
 * it. Setters change a value only when it differs, and then mark it invalid. A prefab change marks
 * Style and a transform change marks Size. Draw handles Style by clearing the old children and
 * fetching a new instance, then handles Size by copying the three vectors onto that instance.
 * Clearing children also drops _instance, so a geometry pass after a clear does nothing.
 */
using pure.utils.memory;
using pure.utils.mathTools;
using pure.utils.task;
using UnityEngine;

namespace pure.scene.asset
{
	/// <remarks>
	///     操作骨骼用的prefab，绑在模型的骨骼下
	/// </remarks>
	public abstract class FbxBone_Dll : AssetBehaviorCore
	{
		[SerializeField] private GameObject _prefab;

		[SerializeField] private Vector3 _position = Vector3.zero;

		[SerializeField] private Vector3 _rotate = Vector3.zero;

		[SerializeField] private Vector3 _scale = Vector3.one;

		private Transform _instance;

		public GameObject prefab
		{
			get => _prefab;
			set
			{
				if (_prefab != value)
				{
					_prefab = value;
					Invalidate(InvalidateType.Style);
				}
			}
		}

		public Vector3 position
		{
			get => _position;
			set
			{
				if (_position != value)
				{
					_position = value;
					Invalidate(InvalidateType.Size);
				}
			}
		}


		public Vector3 rotate
		{
			get => _rotate;
			set
			{
				if (_rotate != value)
				{
					_rotate = value;
					Invalidate(InvalidateType.Size);
				}
			}
		}

		public Vector3 scale
		{
			get => _scale;
			set
			{
				if (_scale != value)
				{
					_scale = value;
					Invalidate(InvalidateType.Size);
				}
			}
		}

		public int nameHash { get; private set; }


		protected override void Awake()
		{
			// Hashes the object name before base.Awake runs.
			nameHash = GUID.GetHashCode(name);
			base.Awake();
		}

		protected override void Draw()
		{
			if (IsInvalidate(InvalidateType.Style))
			{
				draw_style();
				Invalidate(InvalidateType.Size, false);
			}

			if (IsInvalidate(InvalidateType.Size)) draw_gemomtry();
		}

		private void draw_style()
		{
			ClearChildren();

			if (_prefab)
			{
				var go = GameObjectPool.Get(_prefab, LifeMode.SceneLife);
				if (go)
				{
					_instance = go.transform;
					_instance.SetParent(container, false);
					go.SetActive(true);

					// When the instance carries a bullet effect, that effect starts at once. The
					// instance then takes this object's layer throughout its hierarchy.
					var l_bullet = go.GetComponent<FxBulletPrefab_Dll>();
					if (l_bullet) l_bullet.Play();
					GameObjectUtils.SetLayerRecusive(go.transform, gameObject.layer);
				}
			}
		}

		private void draw_gemomtry()
		{
			if (_instance)
			{
				_instance.localPosition = _position;
				// _rotate holds Euler angles in degrees.
				_instance.localRotation = Quaternion.Euler(_rotate);
				_instance.localScale = _scale;
			}
		}

		/// <summary>
		/// Drops the cached transform so draw_gemomtry cannot touch an instance that is gone.
		/// </summary>
		protected override void ClearChildren()
		{
			base.ClearChildren();
			_instance = null;
		}
	}
}
