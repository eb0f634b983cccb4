/*
 * Loads a shadow prefab, takes a pooled instance under the scene root, and each frame moves it to
 * the entity. The instance is turned and stretched by the scene's fake shadow light, and its
 * animator is driven from the entity's main animation collection. Enabling restarts the load, and
 * disabling returns the instance to the pool.
 */
namespace game.mono.shadow
{
	using game.ai.entity;
	using game.manager;
	using game.physic;
	using game.scene;
    using pure.assetdb;
	using pure.database;
	using pure.physic;
    using pure.refactor;
    using pure.steer;
    using pure.utils.memory;
    using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using Action = System.Action;

	public abstract class PrefabShadow_Dll : MonoBehaviour
	{
		[AssetPtr(typeof(GameObject), "Shadow Prefab")]
		public AssetPtr								prefab;
		private	GameObject							_shadow;
		public IModelEntity							entity;
		private Transform							_role;
		private Animator							_animator;
		private readonly AnimCollection.Collection	_ac									= new AnimCollection.Collection();
		protected void OnEnable()
		{
			// Stops any load still running, so two loads cannot both place an instance.
			StopAllCoroutines();
			StartCoroutine(load());
		}
		private IEnumerator load()
		{
			// Any earlier instance goes back to the pool before loading starts. An empty prefab
			// path leaves the component with no shadow.
			remove_shadow();
			if(string.IsNullOrEmpty(prefab.file))
			{
				yield break;
			}
			PrefabLoader		loader = new PrefabLoader();
			IEnumerator			e = loader.Load(prefab, AssetLife.KeepForever);
			// Steps the loader one step per frame until it finishes.
			while(e.MoveNext())
			{
				yield return null;
			}
			if(!loader.prefab)
			{
				yield break;
			}
			_shadow = GameObjectPool.Get(loader.prefab, LifeMode.SceneLife);
			_shadow.transform.SetParent(SceneCenter.rootTransform);
			_role = _shadow.transform.Find("role");
			_animator = _shadow.GetComponentInChildren<Animator>();
		}
		private void remove_shadow()
		{
			if(_shadow)
			{
				GameObjectPool.Back(_shadow);
				_shadow = null;
			}
		}
		private void update_animator()
		{
			if(!_animator)
			{
				return;
			}
			_ac.Update(_animator, entity.animCollection.main);
		}
		protected void Update()
		{
			if(!_shadow)
			{
				return;
			}
			if(entity == null)
			{
				return;
			}
			Vector3 targetPos = entity.position;
			FakeShadowLight_Dll pshadow = SceneCenter.pshadow;
			if(pshadow)
			{
				Vector3 angles = pshadow.transform.rotation.eulerAngles;
				// Only the light's yaw turns the shadow, so it stays flat on the ground.
				_shadow.transform.rotation = Quaternion.Euler(new Vector3(0, angles.y, 0));
				if(_role)
				{
					Vector3 normal = pshadow.transform.rotation * Vector3.forward;
					float length = normal.magnitude;
					// The rotated forward vector is unit length, so y is its vertical part. A
					// light pitched 30 degrees down gives y = -0.5 and a role y scale of 1.5.
					float y = normal.y / length;
					_role.localScale = new Vector3(1, 1 - y, 1);
				}
				// Raises the shadow by the light's offset, 0.3 by default.
				targetPos.y += pshadow.offset;
			}
			_shadow.transform.position = targetPos;
			update_animator();
		}
		protected void OnDisable()
		{
			remove_shadow();
		}
	}
}
