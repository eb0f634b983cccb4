/*
 * Spawns splash effects at random spots where rays hit geometry. A fixed array of qty drop slots
 * each cycles from None to Wait. A slot moves from Wait to Play once its random delay passes and a
 * ray hits something; the ray is cast along the object's forward axis from a random point in a
 * disc of radius range. On a hit, a prefab instance is taken from GameObjectPool, placed at the
 * hit point and played, and after duration it goes back to the pool while the slot waits again.
 * Timing uses unscaled time, so splashes continue while the game is paused.
 */
using System;
using game.manager;
using pure.refactor;
using UnityEngine;

namespace game.mono.fx
{
	[ExecuteInEditMode]
	public abstract class RainDropHit_Dll : MonoBehaviour
	{
		[PropertyDescriptor("时间间隔范围")]
		public Vector2 intervalRange = new Vector2(1, 5);

		[PropertyDescriptor("半径")]
		public float range = 3f;

		[PropertyDescriptor("长度")]
		public float maxDistance = 10;

		[PropertyDescriptor("数量")]
		public int qty = 20;

		[PropertyDescriptor("水花时长")]
		public float duration=2;

		/// <summary>
		/// 水花预制体
		/// </summary>
		[PropertyDescriptor("水花预制体")]
		public GameObject prefab;

		/// <summary>
		/// True after enable, so the next LateUpdate rebuilds the slot array with the current qty.
		/// </summary>
		bool _dirty = true;

		class Drop
		{
			public GameObject go;
			public Status status;
			public float due;
		}

		Drop[] _drops;

		enum Status
		{
			None, Wait, Play
		}

		protected void OnEnable()
		{
			_dirty = true;
		}

		protected void LateUpdate()
		{
			if (!prefab) {
				return;
			}
			
			create_list ();
			float now = Time.unscaledTime;
			for (int i = 0; i < _drops.Length; i++)
			{
				if (_drops[i] == null) {
					_drops[i] = new Drop();
				}
				update_drop(now, _drops[i]);
			}
		}

		private void update_drop(float now, Drop drop)
		{
			if (drop.status == Status.None) {
				// Random delay between the two ends of the range; with (1, 5) and a random value
				// of 0.5 the drop waits 3 seconds.
				drop.due = now + Mathf.Lerp(intervalRange.x, intervalRange.y, UnityEngine.Random.value);
				drop.status = Status.Wait;
			}
			if (drop.status == Status.Wait&&now>drop.due) {
				var dir = transform.forward;
				var distance = Mathf.Lerp(0, range, UnityEngine.Random.value);
				var flotate = Mathf.Lerp(0, 360, UnityEngine.Random.value);
				// Unit vector at a random angle in the local XY plane, scaled to the random radius
				// and then moved into world space.
				var start = Quaternion.Euler(0, 0, flotate) * UnityEngine.Vector3.up;
				start = start.normalized*distance;
				start = transform.rotation * start + transform.position;

				RaycastHit hit = new RaycastHit();
				// On a miss the slot stays in Wait with its due time already past, so it tries
				// again next frame.
				if (UnityEngine.Physics.Raycast(new Ray(start, dir), out hit, maxDistance, int.MinValue)) {
					var go = pure.utils.memory.GameObjectPool.Get(prefab, pure.utils.memory.LifeMode.SceneLife);

					pure.utils.memory.GameObjectUtils.SetActive(go,true);

					go.transform.SetParent(null, false);
					go.transform.position = hit.point;

					var bullet = go.GetComponent<pure.scene.asset.FxBulletPrefab_Dll>();
					if (bullet) {
						bullet.Play();
					}

					// due now marks when the splash is returned to the pool.
					drop.due = now + duration;
					drop.status = Status.Play;
					drop.go = go;
				}
			}

			if (drop.status == Status.Play && now > drop.due) {
				if (drop.go){
					pure.utils.memory.GameObjectPool.Back(drop.go);
					drop.go = null;
				}
				drop.due = now + Mathf.Lerp(intervalRange.x, intervalRange.y, UnityEngine.Random.value);
				drop.status = Status.Wait;
			}
		}

		private void create_list()
		{
			if (!_dirty) return;
			_dirty = false;
			clear_list();

			_drops = new Drop[qty];
		}

		private void clear_list()
		{
			if (_drops!=null)
			{
				for (int i = 0; i < _drops.Length; i++)
				{
					var drop = _drops[i];
					if (drop.go)
					{
						pure.utils.memory.GameObjectPool.Back(drop.go);
						drop.go = null;
					}
				}
				_drops = null;
			}
		}

		protected void OnDisable()
		{
			clear_list();
			_dirty = true;
		}
	}
}
