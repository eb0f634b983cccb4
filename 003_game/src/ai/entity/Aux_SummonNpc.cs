/*
 * Spawns the summons described by a FireFxAct_Summon node around the entity this aux is attached
 * to. Enter creates a coroutine and Tick advances it. The coroutine resolves the state machine by
 * file name, loads the prefab over several ticks and checks its data components. It then creates
 * the node's quantity of summons in one step. Each summon either waits hidden behind
 * Aux_SummonEnter while the node's child tree plays, or starts at once in Idle with its machine,
 * lifetime and symbiosis. The aux detaches after the coroutine ends.
 */
using System.Collections;
using game.ai.firefx;
using game.lua;
using game.manager;
using pure.assetdb;
using pure.physic;
using pure.stateMachine.machine;
using game.mono.data;
using game.mono.data.npc;
using game.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.material;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;
using Object = UnityEngine.Object;


namespace game.ai.entity
{
	/// <summary>
	/// 召唤物
	/// </summary>
	public sealed class Aux_SummonNpc : IAuxInternalTick
	{
		void IAuxiliary.SetEntity(IEntity val) { _entity = val as IModelEntity; }

		void IAuxiliary.Enter() { _enum = build_progress(); }

		void ITicker.Tick(double now)
		{
			// _enum is not cleared here; Exit, run as part of detaching, clears it.
			if (_enum != null && !_enum.MoveNext())
				_entity.Detach(this);
		}

		void IAuxiliary.Exit() { _enum = null; }

		public Aux_SummonNpc(IModelEntity host, FireFxAct_Summon tree, FireFxRoot root)
		{
			_tree = tree;
			_root = root;
			_host = host;
		}

		private IEnumerator build_progress()
		{
			var machine = _tree.machine;
			var fName = FileTools.GetFileName(machine);
			// Only the file-name part of the machine path is used for the lookup, and a missing
			// machine stops the build before any load.
			if (!MachineFileUtils.TryGet(fName, out _control))
			{
				GlobalLogger.Error($"machine {_tree.machine} lost");
				yield break;
			}

			var loader = new PrefabLoader();
			var prefab = _tree.prefab;
			var load   = loader.Load(prefab);
			while (load.MoveNext()) yield return null;
			// A missing prefab stops the build without logging.
			if (!loader.prefab) yield break;

			var pefab    = loader.prefab;
			var npcData  = pefab.GetComponentInChildren<NpcData_Dll>();
			if (!npcData)
			{
				GlobalLogger.Error($"{prefab} has no npcData");
				yield break;
			}

			var phyData = pefab.GetComponentInChildren<PhysicData_Dll>();
			if (!phyData)
			{
				GlobalLogger.Error($"{prefab} has no physicData");
				yield break;
			}

			var insData = pefab.GetComponentInChildren<NpcInstance_Dll>();
			if (!insData)
			{
				GlobalLogger.Error($"{prefab} has no npcInstance");
				yield break;
			}
		
			var cpx = pefab.GetComponentInChildren<CapsuleCollider>();
			/// 必要的参数
			var r   = cpx ? cpx.radius : .3f;
		
			// Every summon is created in the same tick, once loading is done.
			for (var i = 0; i < _tree.qty; i++) create_sommon(pefab, npcData, phyData, r);
		}

		private void create_sommon(GameObject    prefab,
								   NpcData_Dll   npcData,
								   PhysicData_Dll physic,
								   float         radius)
		{
			var npc = GameObjectPool.Get(prefab, LifeMode.SceneLife);
			var ins = npc.GetComponentInChildren<NpcInstance_Dll>();
			// Unlike the prefab-level flag in the other summon path, this is cleared on the pooled
			// copy itself.
			ins.autoCreate = false;
			var nav  = _host.navScene;
			var pos  = pick_random_position(radius, nav);
			// With no nav scene the summon is left unparented and placement skips the passability
			// check.
			var root = nav != null ? _host.navScene.transform : null;
			var tr   = npc.transform;
			tr.SetParent(root, false);
			tr.position   = pos;
			tr.localScale = Vector3.one;
			var service = new summon_entity(npc,
											physic.speed,
											EntityType.Npc,
											ins.CreateRenderer(npc, true))
			{
				id = GUID.GenerateLong64ByIntanceId(npc.GetInstanceID()),
				orientation = npc.transform.eulerAngles.y,
				name = npc.name,
				rvo = physic.rvoData,
				relation = npcData.relation,
				physicStatus = PhysicMode.UseGravity | PhysicMode.UseGeometry | PhysicMode.UseCollide
			};
			service.mode = ActionMode.InActivate;
			service.navLayer = _host.navLayer;
			// Lua is told about the summon before Aux_Npc and physics are attached.
			BridgeCallLua.SummonNpc(npcData.npcId,
									service,
									_entity,
									ins.properties);
			service.Attach(new Aux_Npc())
				   .Set(ins)
				   .Set(ins.initData)
				   .Set(npcData)
				   .SetBirthPoint(pos);
			service.relation = _entity.isHost
								   ? Relation.Ally
								   : _entity.relation;
			service.Attach(new game.ai.auxliliary.Aux_Physic()).ChangeModel(npc);
			// This replaces the orientation taken from the transform in the initializer.
			service.orientation = _entity.orientation;
			service.runtimeController.instanceID = npc.GetInstanceID();
			service.targets.Set(TargetType.Follow, _entity);
			// Child nodes mean an entry tree must play first, so the summon stays hidden and
			// non-interactive and the machine is swapped in later by Aux_SummonEnter.
			if (_tree.numChildren > 0)
			{
				service.mode        = ActionMode.InActivate;
				service.visible     = false;
				service.interactive = false;
				var renders = service.GetComponentsInChildren<Renderer>();
				foreach (var mr in renders) mr.enabled = false;
				/// 切入行为树
				service.Attach(new Aux_SummonEnter(_tree, _root, _control,_host));
			}

			else
			{
				service.visible     = true;
				service.interactive = true;
				var renders = service.GetComponentsInChildren<Renderer>();
				foreach (var mr in renders) mr.enabled = true;
				service.mode = ActionMode.Idle;
				service.runtimeController.ChangeSource(_control);
				// The lifetime is offset by the summon's current time, as Aux_SummonEnter does for
				// the delayed case.
				if (_tree.duration > 0) service.Attach(new Aux_NpcLife(_tree.duration + service.time.time));
				if (_tree.symbiosis)
				{
					service.Attach(new Aux_SummonSymbiosis(_host));
				}
			}

			/// 召唤者限定 召唤时loval观测
			var taunt = npc.GetComponent<NpcTaunt_Dll>();
			if (taunt) service.Attach(taunt);

			EntityManager.Add(service);

			service.Initialize();
		}

		private Vector3 pick_random_position(float radius, IPhysicScene sc)
		{
			// Example: angleRange (-90, 90), distanceRange (1, 3), radius 0.3 + 0.5 = 0.8 gives a
			// spot in the front half of the entity's facing, between 0.8 and 3.8 away.
			radius += _entity.radius;
			var pos   = _entity.position;
			var ornt  = _entity.orientation;
			var min   = _tree.angleRange.x;
			var max   = _tree.angleRange.y;
			var dMin  = _tree.distanceRange.x;
			var dMax  = _tree.distanceRange.y;

			const int repeatMax = 10;
			for (var repeat = 0; repeat < repeatMax; repeat++)
			{
				var angle = Mathf.Lerp(min, max, _entity.nextRandom) + ornt;
				var direction = VectorMath.Rotate(Vector3.forward,
												   angle);
				var distance = Mathf.Lerp(dMin, dMax,_entity.nextRandom);
				direction = direction.normalized * Mathf.Lerp(radius, radius + distance, _entity.nextRandom);
				direction = pos + direction;
				// Passability is checked against the host's nav scene, while the centre and facing
				// come from the entity this aux is attached to.
				if (sc == null || sc.GetPassable(direction)) return direction;
			}

			return pos;
		}
		

		private CpxController       _control;
		private IModelEntity          _entity;
		private IEnumerator         _enum;
		private readonly FireFxAct_Summon _tree;
		private readonly FireFxRoot    _root;
		private IModelEntity         _host;

		/// <summary>
		/// Starts at the game object's position, which has already been set to the chosen spot.
		/// </summary>
		private sealed class summon_entity : NativeEntity
		{
			internal summon_entity(GameObject go, float sp, EntityType et, IModelRenderer r)
			{
				Attach(r);
				MoveTo(go.transform.position);
				speed      = sp;
				entityType = et;
				name       = go.name;
			}
		}
	}
}
