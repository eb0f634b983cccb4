/*
 * Runs a small flock of pooled boids around the follow target. A leader wanders between random
 * targets inside a box centered on the target. Followers seek the leader, keep apart from each
 * other, and are dropped when they leave a larger box, after which the group tops itself back up.
 * Every enabled group sits in a static set, and EntityManager's clear callback empties all of them
 * and marks each one dead so that none refill.
 */
namespace game.mono.steer
{
	using game.ai.entity;
	using game.manager;
	using pure.assetdb;
	using pure.steer;
	using pure.utils.animation;
	using pure.utils.mathTools;
	using pure.utils.memory;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Rendering;
	using UnityEngine.SceneManagement;
	using SteeringSeek = pure.steer.SteeringSeek;

	public abstract class SteeringGroup_Dll : MonoBehaviour
	{
		/// <summary>
		/// Center offset and size are relative to the focus position, and the box is rebuilt around
		/// the focus every frame.
		/// </summary>
		public Bounds								leadRange							= new Bounds()
		{
			center = new Vector3(0, 3, 0),
			extents = new Vector3(16, 1, 16),
		};
		/// <summary>
		/// Extents of 20 against the leader's 16 leave followers room to trail the leader before
		/// they are dropped.
		/// </summary>
		public Bounds								steerRange							= new Bounds()
		{
			center = new Vector3(0, 3, 0),
			extents = new Vector3(20, 1, 20),
		};
		public BoidSetting[]						setting								= new BoidSetting[0];
		public float								mass								= 1;
		public float								maxSpeed							= 8;
		public float								maxForce							= 0.3F;
		public float								leadMaxSpeed						= 8;
		public float								leadMaxForce						= 0.3F;
		/// <summary>
		/// Seconds between leader retargets, picked at random between x and y each time.
		/// </summary>
		public Vector2								leaderInterval						= new Vector2(1, 3);
		/// <summary>
		/// The number of followers is chosen on each refill. With (1, 5) and a random value of 0.6
		/// the count is 1 + (int)2.4 = 3, so y is reached only when the random value is 1.
		/// </summary>
		public Vector2Int							count								= new Vector2Int(1, 1);
		public Transform							leaderGizmo;
		private readonly leader_boid				_leader								= new leader_boid();
		private readonly List<steer_boid>			_entities							= new List<steer_boid>();
		private static readonly HashSet<SteeringGroup_Dll>
													s_caches							= new HashSet<SteeringGroup_Dll>();
		private bool								_dead;
	    static SteeringGroup_Dll()
	    {
	        EntityManager.ClearCallback += clear_group;
	    }
	    /// <summary>
	    /// Setting _dead stops fill_entitis from spawning again after a global clear.
	    /// </summary>
	    private static void clear_group()
	    {
			foreach(SteeringGroup_Dll action in s_caches)
			{
				action.kill_children();
				action._dead = true;
			}
			s_caches.Clear();
		}
		class steer_boid : ISteerEntity
		{
			internal bool							outRange;
			/// <summary>
			/// This is the group's own list, which includes this boid itself.
			/// </summary>
			internal List<steer_boid> 				neighbors;
			internal SteeringGroup_Dll				group;
			internal BoidSetting					setting;
			internal leader_boid					leader;
			internal Bounds							range;
			private GameObject						_go;
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float maxSpeed
			{
				get
				{
					return group.maxSpeed;
				}
			}
			internal void Start(Transform root)
			{
				_go = GameObjectPool.Get(setting.prefab, LifeMode.SceneLife);
				_go.transform.SetParent(root);
				_go.transform.position = position;
				Animator animator = _go.GetComponentInChildren<Animator>();
				if(animator)
				{
					animator.SetBool(AnimatorType.IsRunning, true);
				}
				GameObjectUtils.SetActive(_go, true);
			}
			internal void Stop()
			{
				if(_go)
				{
					GameObjectPool.Back(_go);
				}
				_go = null;
			}
			/// <summary>
			/// Sums a slowed seek toward the leader and separation from the neighbors, clamps the
			/// result to maxForce, and divides it by mass. It then clamps the velocity to maxSpeed
			/// and integrates over the frame time. A boid that leaves the range is returned and
			/// flagged, and the group removes it after its loop.
			/// </summary>
			internal void Update()
			{
				Vector3 f = Vector3.zero;
				f += new SteeringSeek()
				{
					entity = this,
					slow = 0.5F,
				}.Calc(leader.position);
				f += new SteeringSeperation()
				{
					entity = this,
				}.Calc(neighbors);
				f = Vector3.ClampMagnitude(f, group.maxForce) / group.mass;
				velocity = Vector3.ClampMagnitude(velocity + f, group.maxSpeed);
				position += velocity * Time.deltaTime;
				if(!contains(range, position))
				{
					Stop();
					outRange = true;
					return;
				}
				set_position();
			}
			private void set_position()
			{
				if(!_go)
				{
					return;
				}
				Transform t = _go.transform;
				t.position = position;
				t.rotation = Quaternion.LookRotation(velocity.normalized);
			}
		}
		class leader_boid : ISteerEntity
		{
			internal SteeringGroup_Dll				group;
			internal Vector3						wander;
			internal Bounds							range;
			private float							_wanderTime;
			public Vector3 position { get; private set; }
			public Vector3 velocity { get; set; }
			public float maxSpeed
			{
				get
				{
					return group.leadMaxSpeed;
				}
			}
			internal void Start()
			{
				_wanderTime = 0;
				wander = Vector3.zero;
				velocity = Vector3.zero;
				position = Vector3.zero;
			}
			/// <summary>
			/// Every read draws a new random value.
			/// </summary>
			private float interval
			{
				get
				{
					return Mathf.Lerp(group.leaderInterval.x, group.leaderInterval.y, UnityEngine.Random.value);
				}
			}
			internal void Update()
			{
				Vector3 f = Vector3.zero;
				// Retargets when the timer runs out or when the target has left the moving box. If
				// the leader itself is outside the box, it jumps to a random spot in the box.
				if(Time.time > _wanderTime)
				{
					_wanderTime = Time.time + interval;
					wander = random_position(range);
				}
				if(!contains(range, wander))
				{
					_wanderTime = Time.time + interval;
					wander = random_position(range);
				}
				if(!contains(range, position))
				{
					_wanderTime = Time.time + interval;
					position = random_position(range);
					wander = random_position(range);
				}
				f += new SteeringSeek()
				{
					entity = this,
					slow = 0.5F,
				}.Calc(wander);
				f = Vector3.ClampMagnitude(f, group.leadMaxForce) / group.mass;
				velocity = Vector3.ClampMagnitude(velocity + f, group.leadMaxSpeed);
				position += velocity * Time.deltaTime;
				if(Vector3.Distance(position, wander) < 0.5F)
				{
					// A zero target that falls outside the box is replaced by the range check on
					// the next frame.
					wander = Vector3.zero;
				}
				if(group.leaderGizmo)
				{
					group.leaderGizmo.position = position;
				}
			}
		}
		protected void OnEnable()
		{
			// Start already zeroes the velocity and the wander target, and the group link must be
			// set before Update reads it.
			_leader.Start();
			_leader.velocity = Vector3.zero;
			_leader.wander = Vector3.zero;
			_leader.group = this;
			s_caches.Add(this);
		}
		/// <summary>
		/// Weighted random pick over setting. With weights 1 and 3 and a random value of 0.5, sum
		/// is 2, which fails 2 &lt; 1 and passes 2 &lt; 4, so the second entry is returned.
		/// All-zero weights fall through to the first entry.
		/// </summary>
		private BoidSetting pick()
		{
			float sum = 0;
			foreach(BoidSetting s in setting)
			{
				sum += s.weight;
			}
			sum *= UnityEngine.Random.value;
			float val = 0;
			foreach(BoidSetting s in setting)
			{
				if(sum < val + s.weight)
				{
					return s;
				}
				val += s.weight;
			}
			return setting[0];
		}
		private void fill_entitis(Bounds range)
		{
			if(setting == null || setting.Length == 0)
			{
				return;
			}
			if(_dead)
			{
				return;
			}
			// Only adds boids up to amount. If the live count is already at or above amount,
			// nothing is spawned.
			int amount = count.x + (int)((count.y - count.x) * UnityEngine.Random.value);
			Transform parent = SceneCenter.rootTransform;
			for(int i = _entities.Count; i < amount; i++)
			{
				steer_boid instance = new steer_boid()
				{
					group = this,
					leader = _leader,
					setting = pick(),
					neighbors = _entities,
					position = random_position(range),
					velocity = Vector3.zero,
				};
				instance.Start(parent);
				_entities.Add(instance);
			}
		}
		private void kill_children()
		{
			foreach(steer_boid entity in _entities)
			{
				entity.Stop();
			}
			_entities.Clear();
		}
		private static Vector3 random_position(Bounds range)
		{
			Vector3 position = Vector3.zero;
			for(int i = 0; i < 3; i++)
			{
				// Each axis is drawn uniformly between the box's min and max.
				position[i] = Mathf.Lerp(range.min[i], range.max[i], UnityEngine.Random.value);
			}
			return position;
		}
		private static bool contains(Bounds range, Vector3 p)
		{
			// The test is two-dimensional, using whatever components VectorMath.ToVec2 keeps from
			// the box and the point.
			Rect rect = new Rect()
			{
				position = VectorMath.ToVec2(range.min),
				size = VectorMath.ToVec2(range.size),
			};
			return rect.Contains(VectorMath.ToVec2(p));
		}
		protected void OnDisable()
		{
			// The group stays in s_caches while disabled, and only OnDestroy removes it.
			kill_children();
		}
		protected void OnDestroy()
		{
			kill_children();
			s_caches.Remove(this);
		}
		/// <summary>
		/// The leader moves first so followers seek its new position. Boids flagged out of range
		/// are removed only after the loop, and then the group refills.
		/// </summary>
		protected void Update()
		{
			IModelEntity	focus = SceneCenter.followTarget as IModelEntity;
			if(focus == null)
			{
				return;
			}
			if(!isActiveAndEnabled)
			{
				return;
			}
			_leader.range = new Bounds(focus.position + leadRange.center, leadRange.size);
			_leader.Update();
			Bounds range = new Bounds(focus.position + steerRange.center, steerRange.size);
			foreach(steer_boid entity in _entities)
			{
				entity.range = range;
				entity.Update();
			}
			_entities.RemoveAll(e => {
				return e.outRange;
			});
			fill_entitis(range);
		}

		/// <summary>
		/// prefab is the pooled object spawned for a boid, and weight is its share in pick.
		/// </summary>
		[Serializable]
		public struct BoidSetting
		{
			public GameObject							prefab;
			public float								weight;
		}
	} // class SteeringGroup_Dll
} // namespace game.mono.steer
