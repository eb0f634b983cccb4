/*
 * Spawns a single summoned NPC for the host entity from settings held in a Lua table. Enter
 * creates a coroutine and each Tick advances it by one step, so the prefab load is spread over
 * frames. The coroutine then checks the prefab's data components and takes a copy from the pool.
 * It places the copy, builds an npc_entity tied to the host by relation, follow target and facing,
 * chooses its state machine and registers it. Once the coroutine ends, whether it succeeded or
 * stopped on an error, the aux detaches itself.
 */
using System.Collections;
using pure.assetdb;
using pure.lua;
using game.manager;
using game.mono.data;
using game.mono.data.npc;
using game.physic;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.ticker;
using pure.utils.debug;
using pure.utils.material;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;
using XLua;

namespace game.ai.entity
{
	/// <summary>
	/// 召唤Npc Aux
	/// </summary>
	public class Aux_CreateSummonNpc : IAuxInternalTick
	{
		/// <summary>
		///     创建
		/// </summary>
		/// <param name="tb"></param>
		public Aux_CreateSummonNpc(LuaTable tb) : this(tb, Vector3.zero)
		{
		}

		/// <summary>
		///     创建
		/// </summary>
		/// <param name="tb"></param>
		public Aux_CreateSummonNpc(LuaTable tb, Vector3 p)
		{
			// The table gives the id, prefab address, lifetime, an int cast to SummonCreate for
			// the spawn mode, and an optional machine file name.
			_id = tb.Get<long>("id");
			_prefab = tb.Get<string>("prefab");
			_duetime = tb.Get<double>("duetime");
			_create = (SummonCreate) tb.Get<int>("mode");
			_machine = tb.Get<string>("machine");
			// A zero position later means "pick a random spot", so the one-argument constructor
			// always gets a random placement.
			_position = p;
		}

		void IAuxiliary.SetEntity(IEntity entity)
		{
			_entity = entity as IModelEntity;
		}
		
		void IAuxiliary.Enter()
		{
			// Nothing is loaded here; the first step runs on the next Tick.
			_process = build_progress();
		}

		void IAuxiliary.Exit()
		{
		}

		void ITicker.Tick(double now)
		{
			// MoveNext returning false covers both normal completion and every early yield break,
			// so failed builds also detach.
			if (_process != null && !_process.MoveNext())
			{
				_process = null;
				_entity.Detach(this);
			}
		}

		private IEnumerator build_progress()
		{
			/// 模型
			var loader = new PrefabLoader();
			var load = loader.Load(_prefab);
			while (load.MoveNext()) yield return null;

			if (!loader.prefab)
			{
				GlobalLogger.Error($"prefab {_prefab} lost");
				yield break;
			}

			var prefab = loader.prefab;

			var npcData = prefab.GetComponentInChildren<NpcData_Dll>();
			if (!npcData)
			{
				GlobalLogger.Error($"{_prefab} has no npcData");
				yield break;
			}

			var physicData = prefab.GetComponentInChildren<PhysicData_Dll>();
			if (!physicData)
			{
				GlobalLogger.Error($"{_prefab} has no physicData");
				yield break;
			}

			var instance = prefab.GetComponentInChildren<NpcInstance_Dll>();
			if (!instance)
			{
				GlobalLogger.Error($"{_prefab} has no npcInstance");
				yield break;
			}

			/// 禁止自动创建
			instance.autoCreate = false;

			var npc = GameObjectPool.Get(loader.prefab, LifeMode.SceneLife);
			
			// The capsule radius, or 0.3 without a collider, keeps the random spot clear of the
			// host.
			if (_position == Vector3.zero)
			{
				//取随机半径
				var cpx = prefab.GetComponentInChildren<CapsuleCollider>();
				var r = cpx ? cpx.radius : .3f;
				_position = pick_random_position(r, _entity.navLayer);
			}

			var root = _entity.navScene.transform;
			
			var tr = npc.transform;
			tr.SetParent(root, false);
			tr.position = _position;
			tr.localScale = Vector3.one;
			GameObjectUtils.SetActive(npc, true);
			var service = new npc_entity(npc, physicData.speed, EntityType.Npc, instance.CreateRenderer(npc, true))
			{
				id = _id,
				name = npc.name,
				rvo = physicData.rvoData,
				physicStatus = PhysicMode.UseGravity | PhysicMode.UseGeometry | PhysicMode.UseCollide
			};
			service.mode = ActionMode.InActivate;
			service.Attach(new Aux_Npc())
				   .Set(instance)
				   .Set(instance.initData)
				   .Set(npcData)
				   .SetBirthPoint(_position);
			service.propertyCollection.Set(instance.properties);
			// A host entity gets allied summons; any other owner passes on its own relation.
			service.relation = _entity.isHost
								   ? Relation.Ally
								   : _entity.relation;
			service.Attach(new game.ai.auxliliary.Aux_Physic()).ChangeModel(npc);
			service.targets.Set(TargetType.Follow, _entity);
			service.orientation = _entity.orientation;
			// The lifetime is passed as read, and only when it is positive.
			if (_duetime > 0) service.Attach(new Aux_NpcLife(_duetime));

			// A named machine that cannot be found falls back to the one stored on the prefab's
			// instance data.
			if (string.IsNullOrEmpty(_machine) || !MachineFileUtils.TryGet(_machine, out var mch))
			{
				mch = instance.machineData.GetControl();
			}

			service.runtimeController.ChangeSource(mch);
			service.runtimeController.instanceID = npc.GetInstanceID();
			service.navLayer = _entity.navLayer;

			// In Create mode with a BecomeVisible action, the summon starts hidden and inactive
			// and plays that action's scene tree; otherwise the dissolve keyword is turned off and
			// it goes straight to Idle.
			if (_create == SummonCreate.Create
				&& service.actionCollection.TryGet(ActionType.BecomeVisible, ActionPhase.Normal, out var bv))
			{
				service.visible = false;
				service.GetAttach<SingleRenderer>().visible = false;
				foreach (var cp in npc.GetComponentsInChildren<Renderer>())
					cp.enabled = false;
				service.mode = ActionMode.InActivate;
				var source = bv.root;
				// Stopping here happens before EntityManager.Add, so no entity is registered.
				if (source == null)
				{
					GlobalLogger.Error("fuck tree is nil");
					yield break;
				}

				service.Attach(new scenetree.Aux_SceneTreeRunner(source));
			}
			else
			{
				new SetShaderKeywordEnabledJob().Call(service,
													  ShaderProperty.KDissolveOn,
													  false);
				service.mode = ActionMode.Idle;
			}

			var taunt = npc.GetComponent<NpcTaunt_Dll>();
			if (taunt) service.Attach(taunt);
			/// 加入manager
			EntityManager.Add(service);
			service.Initialize();
		}

		/// <summary>
		/// Example: collider 0.3 plus host radius 0.5 gives 0.8; the distance falls in [0.8, 5], so
		/// the offset length falls in [0.8, 0.8 + distance], at most 5.8, in any direction around
		/// the host's facing.
		/// </summary>
		private Vector3 pick_random_position(float radius, short sceneLy)
		{
			EntityManager.TryGetNavigator(sceneLy, out var nav);
			radius += _entity.radius;
			var pos = _entity.position;
			var ornt = _entity.orientation;
			const int repeatMax = 10;
			for (var repeat = 0; repeat < repeatMax; repeat++)
			{
				var angle = Mathf.Lerp(-180f, 180f, _entity.nextRandom) + ornt;
				var direction = VectorMath.Rotate(Vector3.forward, angle);
				var distance = Mathf.Lerp(radius, 5f, _entity.nextRandom);
				direction = direction.normalized * Mathf.Lerp(radius, radius + distance, _entity.nextRandom);
				direction = pos + direction;
				// Without a navigator the first candidate is accepted.
				if (nav == null || nav.GetPassable(direction)) return direction;
			}

			// After ten impassable candidates the summon spawns on the host's own position.
			return pos;
		}

		private readonly long _id;
		private readonly string _prefab, _machine;
		private readonly double _duetime;
		private readonly SummonCreate _create;
		private IModelEntity          _entity;
		private IEnumerator           _process;
		private Vector3               _position;

		/// <summary>
		/// Built after the transform is placed, so MoveTo puts the entity on the spawn point.
		/// </summary>
		private sealed class npc_entity : NativeEntity
		{
			internal npc_entity(GameObject go, float sp, EntityType et, IModelRenderer render)
			{
				Attach(render);
				MoveTo(go.transform.position);
				speed      = sp;
				entityType = et;
				name       = go.name;
			}
		}
	}
}
