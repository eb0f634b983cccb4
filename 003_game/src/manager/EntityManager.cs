/*
 * Keeps every live entity in a map keyed by id, with the same entities held in a ticker heap, and
 * drives them once per frame. Update stamps each complex entity with one shared frame time, runs
 * the heap and then every registered physics scene, and hands navigation to ThreadSystem.Run. The
 * navigation pass gives each scene the model entities, bullets and walls on its layer. Add and
 * Remove keep the map and the heap in step, and give each entity an adapter so it can add or
 * remove itself. The same map is used to find NPCs, to track the entity under the mouse, and to
 * tear everything down in Clear and DisposeAllEntities.
 */
namespace game.manager {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using pure;
	using pure.lua;
	using pure.stateMachine;
	using pure.stateMachine.core;
	using pure.ticker;
	using pure.utils.events;
	using pure.utils.input;
	using pure.utils.mathTools;
	using pure.utils.memory;
	using pure.utils.task;
	using game.ai.entity;
	using game.ai.firefx;
	using game.ai.personality.message;
	using game.mono.data;
	using game.mono.mono;
	using game.physic;
	using game.scene;
	using UnityEngine;
	using XLua;

	[LuaCallCSharp]
	public static class EntityManager {
		[BlackList]
		public delegate void ClearAction();

		private static ClearAction s_clear_action;

		/// <summary>
		/// Removing before adding means a handler is held at most once, so subscribing it twice
		/// still runs it once per clear.
		/// </summary>
		public static event ClearAction ClearCallback {
			add {
				s_clear_action -= value;
				s_clear_action += value;
			}
			remove => s_clear_action -= value;
		}

		public static void CallClear() { s_clear_action?.Invoke(); }

		public delegate void OnPostUpdate();

		/// <summary>
		/// onBeforeUpdate runs first and onLateUpdate runs last in Update, and neither runs while
		/// SceneManager is not ready.
		/// </summary>
		public static OnPostUpdate onLateUpdate;
		public static OnPostUpdate onBeforeUpdate;


		[BlackList] public static DetectMode detectMode = DetectMode.Normal;
		internal static Outline[] outlines = null;

		/// <summary>
		/// These are walls registered through AddWall. update_cpp reads them under the same lock
		/// and keeps those whose sceneLayer matches the scene being updated.
		/// </summary>
		private static readonly List<CollideWall> s_walls   = new List<CollideWall>();
		/// <summary>
		/// Holds one entry per registered scene. TryGetNavigator and the navigation pass look
		/// scenes up by their layer.
		/// </summary>
		private static readonly List<IPhysicScene>      s_physics = new List<IPhysicScene>();

		/// <summary>
		/// Add assigns this adapter to each entity as its ticker, so entity code adds and removes
		/// through EntityManager.
		/// </summary>
		[BlackList] public static readonly IEntityTicker ticker = new InterTicker();

		private class InterTicker:IEntityTicker {
			T IEntityTicker.Remove<T>(T t) { return Remove(t); }

			T IEntityTicker.Add<T>(T t) { return Add(t); }
		}

		/// <summary>
		/// HotfixTicker.logic_tick executes this heap just before Update, separately from the
		/// entity heap.
		/// </summary>
		[BlackList]
		public static readonly TickerHeap mainThread = new TickerHeap {name = "entity_main_thread_15"};

		/// <summary>
		/// Holds the same entities as entityMap. Update executes it each frame with the current
		/// time.
		/// </summary>
		private static readonly TickerHeap heap = new TickerHeap();

		[BlackList]
		public static void RegisterNav(IPhysicScene nav) {
			if (!s_physics.Contains(nav)) {
				s_physics.Add(nav);
			}
		}

		[BlackList]
		public static void RemoveNav(IPhysicScene nav) {
			s_physics.Remove(nav);
		}

		/// <summary>
		/// Returns the first registered scene whose layer equals ly, or null and false if none
		/// matches.
		/// </summary>
		[BlackList]
		public static bool TryGetNavigator(short ly, out IPhysicScene nav) {
			for (int i = 0; i < s_physics.Count; ++i) {
				if (s_physics[i].layer == ly) {
					nav = s_physics[i];
					return true;
				}
			}

			nav = null;
			return false;
		}

		/// <summary>
		/// All reads and writes lock on this dictionary itself.
		/// </summary>
		static readonly Dictionary<long, IEntity> entityMap = new Dictionary<long, IEntity>();

		/// <summary>
		/// 添加到实体列表
		/// </summary>
		[BlackList]
		public static T Add<T>(T val) where T : class, IEntity {
			lock (entityMap) {
				if (!entityMap.ContainsKey(val.id)) {
					val.ticker = ticker;
					entityMap.Add(val.id, val);
					heap.Add(val);
				}
			}

			return val;
		}

		/// <summary>
		/// 移除从实体列表
		/// </summary>
		[BlackList]
		public static T Remove<T>(T val) where T : class, IEntity {
			lock (entityMap) {
				if (entityMap.ContainsKey(val.id)) {
					entityMap.Remove(val.id);
					heap.Remove(val);
				}
			}

			return val;
		}

		[BlackList]
		public static T Remove<T>(long id) where T : class, IEntity {
			lock (entityMap) {
				if (entityMap.TryGetValue(id, out var val)) {
					entityMap.Remove(id);
					heap.Remove(val);

					return (T) val;
				}
			}

			return default;
		}

		internal static void SetDetectMode(int mode) {
			detectMode = (DetectMode) mode;
		}

		private static void raycast_undermouse() {
			var host = SceneCenter.followTarget as IModelEntity;
			entityUnderMouse = detectMode == DetectMode.AllEnemy
				? game.ai.machine.HostAct_IOMove.raycast_undermouse(e => host != null && host.GetRelationTo(e) == Relation.Enemy)
				: game.ai.machine.HostAct_IOMove.raycast_undermouse();
		}

		private static IModelEntity s_undermouse;

		/// <summary>
		/// Changing the value sends Out to the old entity and then Over to the new one, and then
		/// tells the listeners added through AddListener. Setting the same value does nothing, and
		/// setting null only ends the old one.
		/// </summary>
		public static IModelEntity entityUnderMouse {
			get => s_undermouse;
			set {
				if (s_undermouse == value) return;
				
				if (s_undermouse != null) {
					s_undermouse.mouseEvent.Invoke(TouchEventType.Out);
				}

				s_undermouse = value;

				if (s_undermouse != null) {
					s_undermouse.mouseEvent.Invoke(TouchEventType.Over);
				}
				onUnderMouseChanged.Invoke(s_undermouse);
			}
		}

		private static SimpleEvent<IModelEntity> onUnderMouseChanged = new SimpleEvent<IModelEntity>();

		/// <summary>
		/// Returns the map's live value collection, not a copy.
		/// </summary>
		public static IEnumerable<IEntity> everyOne {
			get { lock (entityMap) return entityMap.Values;}
		}

		[BlackList]
		public static void AddListener(Action<IModelEntity> onChange) {
			onUnderMouseChanged.AddListener(onChange);
		}

		[BlackList]
		public static void RemoveListener(Action<IModelEntity> onChange) {
			onUnderMouseChanged.RemoveListener(onChange);
		}


		[BlackList]
		public static T Find<T>(long id) where T : class, IEntity {
			lock (entityMap) {
				if (!entityMap.TryGetValue(id, out var c)) return default;

				return (T) c;
			}
		}

		[BlackList]
		public static void Foreach<T>(Action<T> func) where T : IEntity {
			lock (entityMap) {
				foreach (var t in entityMap.Values.OfType<T>()) {
					func(t);
				}
			}
		}

		[BlackList]
		public static bool TryGetOutline(EntityType type, Relation relation, out Outline ol) {
			if (outlines != null) {
				for (int i = 0; i < outlines.Length; i++) {
					var cur = outlines[i];
					if ((cur.type & type) != 0 && cur.relation == relation) {
						ol = outlines[i];
						return true;
					}
				}
			}

			ol = default;
			return false;
		}

		[BlackList]
		public static void Update(double now) {
			if (!SceneManager.ready) return;

			onBeforeUpdate?.Invoke();

			MessageManager.Tick();

			lock (entityMap) {
				// One TimeVo is shared by every complex entity this frame, so all of them see the
				// same time and frame number.
				TimeVo time = new TimeVo {time = now, frame = GameTicker.frameCount};

				foreach (var pair in entityMap) {
					if (pair.Value is IComplexEntity e) e.time = time;
				}
			}

			heap.Execute(now);

			for (int i = 0; i < s_physics.Count; i++) {
				s_physics[i].Update();
			}

			ThreadSystem.Run(update_nav, now);

			raycast_undermouse();

			onLateUpdate?.Invoke();
		}

		/// <summary>
		/// This flag is checked and set under a lock, so an overlapping navigation pass returns at
		/// once instead of waiting.
		/// </summary>
		class once_lock {
			public bool locked;
		}

		static once_lock s_lock = new once_lock();

		[BlackList]
		private static void update_nav(double now) {
			if (!SceneManager.ready) return;
			lock (s_lock) {
				if (s_lock.locked) return;
				s_lock.locked = true;
			}

			for (int i = 0; i < s_physics.Count; i++) {
				update_cpp(now, s_physics[i]);
			}

			lock (s_lock)
				s_lock.locked = false;
		}

		/// <summary>
		/// Builds this scene's entity, bullet and wall lists in pooled lists, then passes them to
		/// UpdateAgents. The pooled lists are released when the using blocks end.
		/// </summary>
		private static void update_cpp(double now, IPhysicScene scene) {
			using (var unets = new RecycleListVO<IModelEntity>())
			using (var ubullets = new RecycleListVO<IBullet>())
			using (var uwalls = new RecycleListVO<CollideWall>()) {
				List<IModelEntity> unet    = unets.list;
				List<IBullet>    ubullet = ubullets.list;
				List<CollideWall>   uwall   = uwalls.list;

				lock (entityMap) {
					foreach (var item in entityMap.Values) {
						if (item is IModelEntity) addto_update_entities(scene, item as IModelEntity, unet, uwall);

						if (item is IBullet) addto_update_bullets(scene, item as IBullet, ubullet);
					}
				}

				lock (s_walls) {
					for (int i = 0; i < s_walls.Count; i++) {
						if (s_walls[i].sceneLayer == scene.layer) uwall.Add(s_walls[i]);
					}
				}

				scene.UpdateAgents(now, unet, ubullet, uwall);
			}
		}

		/// <summary>
		/// An entity is skipped when it is disposed, on another layer, has no physic status, has no
		/// rvo, or is inactive, dead or executing. An accepted entity also adds its cylinders that
		/// have a transform to the wall list.
		/// </summary>
		private static void addto_update_entities(IPhysicScene sc, IModelEntity m, ICollection<IModelEntity> to_entities,
			ICollection<CollideWall> to_walls) {
			if (m.isDisposed || m.navLayer != sc.layer) return;

			if (m.physicStatus == pure.physic.PhysicStatus.None) return;

			if (m.rvo == null) return;

			if (m.mode == ActionMode.InActivate || m.mode == ActionMode.Dead || m.mode == ActionMode.Execute) return;

			to_entities.Add(m);

			var cyls = m.physic?.cylinders;
			
			if (cyls != null) {
				for (int i = 0; i < cyls.Count; i++) {
					var c = cyls[i];
					if (c.transform) to_walls.Add(c);
				}
			}
		}

		/// <summary>
		/// A bullet only needs to be undisposed and on the scene's layer.
		/// </summary>
		private static void addto_update_bullets(IPhysicScene sc, IBullet b, ICollection<IBullet> to) {
			if (b.isDisposed) return;

			if (b.navLayer != sc.layer) return;

			to.Add(b);
		}

		/// <summary>
		/// Only the first position registered for a type id is kept. Later registrations are
		/// ignored.
		/// </summary>
		static readonly Dictionary<int, Vector3> npcLocation = new Dictionary<int, Vector3>();

		[BlackList]
		public static void RegisterNpcLocation(int npcTypeId, Vector3 pos) {
			if (!npcLocation.ContainsKey(npcTypeId)) {
				npcLocation.Add(npcTypeId, pos);
			}
		}

		[BlackList]
		public static bool TryGetNpcLocation(int npcTypeID, out Vector3 pos, out IModelEntity tgt) {
			using (var rcl = new RecycleListVO<IModelEntity>()) {
				var target_npcs = rcl.list;

				lock (entityMap)
					foreach (var item in entityMap.Values) {
						if (item is IModelEntity) {
							var mod = item as IModelEntity;
							if (mod.data is Aux_Npc asaux && asaux.npcId == npcTypeID) {
								target_npcs.Add(mod);
							}
						}
					}

				if (target_npcs.Count == 0) {
					pos = Vector3.zero;
					tgt = null;
					return false;
				}

				if (target_npcs.Count == 1) {
					var e = target_npcs[0];
					var pas = e.GetAttach<IAuxSidePosition>();
					tgt = e;
					pos = pas !=null?pas.position : e.position;
					return true;
				}

				if (!npcLocation.TryGetValue(npcTypeID, out pos)) {
					Vector3 accepted = Vector3.zero;
					for (int i = 0; i < target_npcs.Count; i++) {
						accepted += target_npcs[i].position;
					}

					pos = accepted / target_npcs.Count;
				}

				tgt = target_npcs[GameTicker.systemRandom.Next(0, target_npcs.Count)];
				return true;
			}
		}

		/// <summary>
		/// Returns the first match in map order. Either Aux_Npc or IAux_NpcData data counts as a
		/// match.
		/// </summary>
		public static bool TryFindNpcByTypeId(int npcTypeId, out IModelEntity npc) {
			lock (entityMap)
				foreach (var item in entityMap.Values) {
					if (item is IModelEntity) {
						var mod = item as IModelEntity;
						if (mod.data is Aux_Npc asaux && asaux.npcId == npcTypeId) {
							npc = mod;
							return true;
						}
						
						if (mod.data is IAux_NpcData asposData && asposData.npcId == npcTypeId) {
							npc = mod;
							return true;
						}
					}
				}

			npc = null;
			return false;
		}

		/// <summary>
		/// Returns false when the id is missing or the stored entity is not an IModelEntity.
		/// </summary>
		public static bool TryFind(long instanceId, out IModelEntity entity) {
			lock (entityMap) {
				if (!entityMap.TryGetValue(instanceId, out var ee)) {
					entity = null;
					return false;
				}
				
				entity = ee as IModelEntity;
				
				return entity != null;
			}
		}

		public static bool TryGetTeleport(IModelEntity host, out Teleport_Dll tel) {
			return Teleport_Dll.TryGetTeleportUnderPosition(host, out tel);
		}

		public static bool FindTeleport(IModelEntity host, int sceneId, IList<Teleport_Dll> to) {
			return Teleport_Dll.TryFind(host, sceneId, to);
		}

		/// <summary>
		/// Iterates over a copy of the values so the map can change while entities dispose. Then it
		/// clears all state and raises ClearCallback, all while holding the lock.
		/// </summary>
		public static void DisposeAllEntities() {
			lock (entityMap) {
				foreach (var e in entityMap.Values.ToArray()) {
					e.Dispose();
				}

				Clear();
				s_clear_action?.Invoke();
			}
		}

		public static string GetStatusInfo() {
			lock (entityMap) {
				return $"map:{entityMap.Count} , heap:{heap.size}";
			}
		}

		internal static void AddWall(CollideWall wall) {
			lock (s_walls) {
				if (!s_walls.Contains(wall))
					s_walls.Add(wall);
			}
		}

		internal static void RemoveWall(CollideWall wall) {
			lock (s_walls) {
				s_walls.Remove(wall);
			}
		}

		/// <summary>
		/// Appends every entity of type T to the collection without clearing it first.
		/// </summary>
		internal static void ToArray<T>(ICollection<T> to) {
			lock (entityMap) {
				foreach (var pair in entityMap) {
					var value = pair.Value;
					if (value is T t) to.Add(t);
				}
			}
		}

		[BlackList]
		public static void Clear() {
			GameTicker.ClearJobs();
			heap.Clear();
			lock (entityMap) entityMap.Clear();
			lock (s_walls) s_walls.Clear();
			s_physics.Clear();
			s_undermouse = null;
		}
	}
}
