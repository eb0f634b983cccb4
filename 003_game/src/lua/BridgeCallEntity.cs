/*
 * Lets Lua scripts, through XLua, inspect and drive game entities by numeric id. Most calls
 * resolve the id with id_to_entity, which logs a warning on a miss; the method then returns a
 * neutral value (0, false, null or the input vector) or does nothing. Longer actions are handed to
 * the entity as attached objects (scene tree runs, animation queues, summons, skill changes, timed
 * effects) instead of being run inside the call. Static fields hold the player's host, hero,
 * career and gender ids, which Lua writes through setters. Drop pickup, teleport checks and focus
 * switching act on SceneCenter.followTarget as the player.
 */
using System;
using pure.lua;
using XLua;
using pure.assetdb;
using game.mono.ai;
using game.mono.data;
using game.mono.mono;
using game.ai.entity;
using game.ai.machine;
using game.ai.machine.vo;
using game.ai.scenetree;
using game.physic;
using UnityEngine;
using game.manager;
using game.mono.data.npc;
using game.ui;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils;
using pure.utils.animation;
using pure.utils.debug;
using pure.utils.mathTools;
using game.ai.auxliliary;
using game.ai.client;
using pure.utils.memory;

namespace game.lua
{
    [XLua.LuaCallCSharp]
    [pure.lua.LuaNameSpace]
    public static class BridgeCallEntity
    {
        /// <summary>
        /// BlackList keeps this field out of XLua's generated bindings, so Lua can change it only
        /// through SetHost and cannot read it directly.
        /// </summary>
        [BlackList] public static long hostId;
        [BlackList] public static int heroId = 0;
        [BlackList] public static int careerId = 0;
        [BlackList] public static int gender = 0;

        [pure.lua.LuaNameSpace]
        public static void SetHost(long val)
        {
            hostId = val;
        }

        [pure.lua.LuaNameSpace]
        public static void SetHero(int val)
        {
            heroId = val;
        }

        [pure.lua.LuaNameSpace]
        public static void SetCareer(int val)
        {
            careerId = val;
        }

        [pure.lua.LuaNameSpace]
        public static void SetGender(int val)
        {
            gender = val;
        }

        /// <summary>
        /// Shorthand for the generic lookup typed as IModelEntity, the type most bridge methods
        /// work on.
        /// </summary>
        private static IModelEntity id_to_entity(long entityId)
        {
            return id_to_entity<IModelEntity>(entityId);
        }


        /// <summary>
        /// Finds the entity in EntityManager and returns null on a miss. The warning prints the id
        /// in hex, so id 255 is logged as "FF". Callers must check for null and choose their own
        /// fallback value.
        /// </summary>
        private static T id_to_entity<T>(long entityId) where T : class, pure.stateMachine.IEntity
        {
            var entity = EntityManager.Find<T>(entityId);
            if (entity == null)
            {
                GlobalLogger.Warn(string.Format("entity : {0:X} is not find", entityId));
                return null;
            }

            return entity;
        }

        [pure.lua.LuaNameSpace]
        public static void SystemCopyString(string val)
        {
            GUIUtility.systemCopyBuffer = val;
        }

        /// <summary>
        /// A Dead mode also hides the entity. The mode is set even when the entity has no data
        /// object, but the mode time is stored only when data exists.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void InitEntityMode(long entityId, int mode, double time)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;
            var m = (ActionMode) mode;
            if (m == ActionMode.Dead)
            {
                target.visible = false;
            }

            target.mode = m;
            IAux_Data data = target.data;
            if (data == null) return;
            data.SetModeTime(m, time);
        }

        /// <summary>
        /// When the entity is missing, the callback is still called with false, so the Lua side
        /// gets an answer instead of waiting forever. Otherwise the callback goes to the attached
        /// Aux_RunTree together with the action type.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void PlaySceneAct(long entityId, int mode, XLua.LuaFunction callback)
        {
            var target = id_to_entity(entityId);
            if (target == null)
            {
                if (callback != null) callback.Action(false);
                return;
            }

            var m = (ActionType) mode;
            var task = new Aux_RunTree(m, callback);
            target.Attach(task);
        }

        [pure.lua.LuaNameSpace]
        public static void SetMode(long entityId, int mode)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;
            target.mode = (ActionMode) mode;
        }

        [pure.lua.LuaNameSpace]
        public static int GetMode(long entityId)
        {
            var target = id_to_entity(entityId);
            // A missing entity reads as mode 0, which cannot be told apart from an entity whose
            // mode really is 0.
            return target == null ? 0 : (int) target.mode;
        }

        [pure.lua.LuaNameSpace]
        public static double GetModeTime(long id, int mode)
        {
            var entity = id_to_entity(id);
            // Returns 0 both when the entity is missing and when it has no data object.
            if (entity == null) return 0;

            if (entity.data == null) return 0;
            return entity.data.GetModeTime((ActionMode) mode);
        }

        [pure.lua.LuaNameSpace]
        public static void SetModeTime(long id, int mode, double time)
        {
            var entity = id_to_entity(id);
            if (entity == null) return;

            if (entity.data == null) return;

            entity.data.SetModeTime((ActionMode) mode, time);
        }

        [pure.lua.LuaNameSpace]
        public static void SetInteractive(long entityId, bool val)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;
            target.interactive = val;
        }

        [pure.lua.LuaNameSpace]
        public static bool GetInteractive(long entityId)
        {
            var target = id_to_entity(entityId);
            return target != null && target.interactive;
        }

        /// <summary>
        /// The table must contain a string "stateName". The whole table, not only the name, is
        /// passed on to the entity's ChangeState, so other keys reach the state too.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void ChangeState(long entityId, XLua.LuaTable tb, int layer)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;
            string newState;
            if (!tb.TryGet("stateName", out newState))
            {
                GlobalLogger.Log("changeState, no stateName found");
                return;
            }

            target.ChangeState(newState, layer, tb);
        }

        /// <summary>
        /// Lua turns a parameter name into its hash here and passes the hash to SetAnimator as the
        /// name argument.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static int GetAnimatorHash(string name)
        {
            return AnimatorType.GetHash(name);
        }

        /// <summary>
        /// The int type is cast to Unity's AnimatorControllerParameterType. One float value is
        /// passed for every parameter type, and a default AnimatorSetJob struct applies it.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void SetAnimator(long id, int name, int type, float val)
        {
            var target = id_to_entity(id);
            if (target != null)
            {
                var t = (AnimatorControllerParameterType) type;
                var job = default(AnimatorSetJob);
                job.Call(target, name, t, val);
            }
        }

        [pure.lua.LuaNameSpace]
        public static void PlayAnimQueue(long entityId, AnimVO[] voList)
        {
            var target = id_to_entity(entityId);

            if (target == null) return;
            target.Attach(new Aux_AnimQueue(voList));
        }

        /// <summary>
        /// The machine is looked up by name through MachineFileUtils. If the lookup fails, an error
        /// is logged and the entity's current controller source stays unchanged.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void CreateMachine(long entityId, string machine)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;

            CpxController cpx;
            if (!MachineFileUtils.TryGet(machine, out cpx))
            {
                GlobalLogger.Error(string.Format("machine {0} not found", machine));
                return;
            }

            target.runtimeController.ChangeSource(cpx);
        }

        /// <summary>
        /// The summon is not made here; an Aux_CreateSummonNpc is built from the Lua table and
        /// attached to the host entity.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void CreateSummon(long host, LuaTable tb)
        {
            var target = id_to_entity(host);
            if (target == null) return;
            var info = new Aux_CreateSummonNpc(tb);

            target.Attach(info);
        }

        [pure.lua.LuaNameSpace]
        public static void CreateSummonOnPosition(long host, Vector3 p, LuaTable tb)
        {
            var target = id_to_entity(host);
            if (target == null) return;
            var info = new Aux_CreateSummonNpc(tb, p);
            target.Attach(info);
        }

        /// <summary>
        /// Tries to move the point onto passable nav ground near it, using the entity's radius;
        /// layer starts at 0 and is passed by ref. If the search fails, the original point is used.
        /// Either way the result is then projected onto the scene surface. Missing entity or nav
        /// scene returns the input unchanged.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static UnityEngine.Vector3 GetNearestPassablePosition(long entity, UnityEngine.Vector3 v)
        {
            var target = id_to_entity(entity);
            if (target == null) return v;
            var scene = target.navScene;
            if (scene == null) return v;
            var r = v;
            int layer = 0;
            if (!scene.TryGetNearestPassablePosition(ref r, ref layer, target.radius)) r = v;
            r = scene.GetSurface(r);
            return r;
        }

        /// <summary>
        /// If the entity has no Aux_NpcLife, one built with 0 is attached. If it already has one,
        /// that one is detached. The two calls therefore act in opposite ways depending on what is
        /// attached.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void DeleteSummon(long npcId)
        {
            var target = id_to_entity(npcId);
            if (target != null)
            {
                var life = target.GetAttach<Aux_NpcLife>();
                if (life == null)
                {
                    target.Attach(new Aux_NpcLife(0));
                    return;
                }

                target.Detach(life);
            }
        }

        [pure.lua.LuaNameSpace]
        public static void MoveTo(long entityId, Vector3 pos)
        {
            var target = id_to_entity(entityId);
            if (target != null)
            {
                target.MoveTo(pos);
            }
        }

        /// <summary>
        /// Uses EntityManager.Find directly instead of id_to_entity, so a missing id logs nothing
        /// and reads as Vector3.zero.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static Vector3 GetPosition(long id)
        {
            var entity = EntityManager.Find<IModelEntity>(id);
            return entity != null ? entity.position : Vector3.zero;
        }

        [pure.lua.LuaNameSpace]
        public static void MoveToEntrance(long entity, long entranceId)
        {
            var target = id_to_entity(entity);
            if (target != null)
            {
                Teleport_Dll.MoveToEntrance(target, entranceId);
            }
        }

        [pure.lua.LuaNameSpace]
        public static void SetOrientation(long entityId, float val)
        {
            var target = id_to_entity(entityId);
            if (target != null)
            {
                target.orientation = val;
            }
        }

        [pure.lua.LuaNameSpace]
        public static float GetOrientation(long entityId)
        {
            var target = id_to_entity(entityId);
            if (target != null)
            {
                return target.orientation;
            }

            return 0;
        }

        [pure.lua.LuaNameSpace]
        public static void SetSpeed(long entityId, float val)
        {
            var target = id_to_entity(entityId);
            if (target != null)
            {
                target.speed = val;
            }
        }

        /// <summary>
        /// An RvoData object is created on first use and then reused, so later calls only overwrite
        /// its four values.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void SetRVO(long entityId, float neighborDistance, float timeHorizon, float obstDistance,
            float timeHorizonObst)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;
            var rvo = target.rvo;

            if (rvo == null)
            {
                target.rvo = new RvoData();
                rvo = target.rvo;
            }

            rvo.neighborDistance = neighborDistance;
            rvo.timeHorizon = timeHorizon;
            rvo.obstDistance = obstDistance;
            rvo.timeHorizonObst = timeHorizonObst;
        }

        [pure.lua.LuaNameSpace]
        public static void SetNavLayer(long entityId, short val)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;
            target.navLayer = val;
        }

        [pure.lua.LuaNameSpace]
        public static void SetRelation(long entityId, int relation)
        {
            var target = id_to_entity(entityId);
            if (target != null)
            {
                target.relation = (Relation) relation;
            }
        }

        [pure.lua.LuaNameSpace]
        public static void SetType(long entityId, int type)
        {
            var target = id_to_entity(entityId);
            if (target != null)
            {
                target.entityType = (EntityType) type;
            }
        }


        /// <summary>
        /// Changes a global EntityManager setting, not a single entity, which is why it takes no
        /// id.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void SetDetectMode(int mode)
        {
            EntityManager.detectMode = (DetectMode) mode;
        }

        /// <summary>
        /// The attack is built with full info and dropped without notice when it reports an error.
        /// It is added to attackCollection before the AUTOSKILL trigger is set on the controller's
        /// parameters, so the queued attack is already in place when the trigger is raised.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void AutoSkill(long entityId, IAttackSource source)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;
            var info = new AttackVO(source, true, AttackVoInfoType.FullInfo);
            if (info.error) return;

            var controller = target.runtimeController;
            target.attackCollection.Add(info);
            controller.GetParam().SetTrigger(AIMachineParameter.TRIGGER_AUTOSKILL);
        }

        /// <summary>
        /// Unlike AutoSkill, nothing is queued and no trigger is set; the attack is wrapped in an
        /// Aux_SkillChangeBody attached to the entity.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void ForceSkill(long entityId, IAttackSource source)
        {
            var target = id_to_entity(entityId);
            if (target == null) return;
            var info = new AttackVO(source, true, AttackVoInfoType.FullInfo);
            if (info.error) return;
            target.Attach(new Aux_SkillChangeBody(info));
        }

        /// <summary>
        /// Borrows a pooled list through RecycleListVO; the using block hands it back even on early
        /// exit. Counts the attached Aux_Skill objects whose typeSkillId matches, so two running
        /// casts of the same skill give 2.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static int GetAuxSkillCount(long id, int skillId)
        {
            var entity = id_to_entity(id);
            if (entity == null) return 0;
            using (var list_temp = new RecycleListVO<Aux_Skill>())
            {
                var list = list_temp.list;
                entity.GetAttachs(list);
                int count = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].typeSkillId == skillId) count++;
                }

                return count;
            }
        }

        /// <summary>
        /// Clears every property set through SetProperty on this entity.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void InvalidProperty(long entityId)
        {
            var entity = id_to_entity(entityId);
            if (entity == null) return;
            entity.propertyCollection.Clear();
        }

        [pure.lua.LuaNameSpace]
        public static void SetProperty(long entityId, int property, float val)
        {
            var entity = id_to_entity(entityId);
            if (entity == null) return;
            entity.propertyCollection.Set(property, val);
        }

        /// <summary>
        /// Effects added by this overload get uuid -1. RemoveEffect can then clear all of them
        /// together by passing -1.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void AddEffect(long entityId, string prefab, float due)
        {
            var entity = id_to_entity(entityId);
            if (entity == null) return;
            entity.Attach(new DuetimeFxRenderer(prefab, due) {uuid = -1});
        }

        [pure.lua.LuaNameSpace]
        public static void AddEffect(long entityId, string prefab, float due, int effId)
        {
            var entity = id_to_entity(entityId);
            if (entity == null) return;
            entity.Attach(new DuetimeFxRenderer(prefab, due) {uuid = effId});
        }

        /// <summary>
        /// Detaches every timed effect whose uuid matches, so ids used more than once are all
        /// removed.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void RemoveEffect(long entityId, int effId)
        {
            var entity = id_to_entity(entityId);
            if (entity == null) return;
            foreach (var a in entity.GetAttachs<DuetimeFxRenderer>())
            {
                if (a.uuid == effId)
                {
                    entity.Detach(a);
                }
            }
        }

        /// <summary>
        /// Only registers a new LuaEntity with EntityManager on nav layer 0. It is not placed on
        /// the map until AddToMap is called with the same id.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void Create(long id, bool visible = true)
        {
            EntityManager.Add<LuaEntity>(new LuaEntity()
            {
                id = id,
                navLayer = 0,
                visible = visible,
            });
        }

        [pure.lua.LuaNameSpace]
        public static void AddToMap(long entityId)
        {
            IModelEntity entity = id_to_entity(entityId);
            if (entity == null) return;
            MapManager.Add(entity);
        }


        [pure.lua.LuaNameSpace]
        public static void CreateDrops(IDropData data)
        {
            new DropCreator(data).Start();
        }

        /// <summary>
        /// The picker is always the current follow target. The item must carry an Aux_Drop as its
        /// data; any other item is ignored without a message.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void PickDrops(long id)
        {
            var picker = SceneCenter.followTarget as IModelEntity;
            if (picker == null) return;
            IModelEntity item = EntityManager.Find<IModelEntity>(id);
            if (item == null) return;
            if (item.data is Aux_Drop) ((Aux_Drop) item.data).Pick(picker);
        }

        [pure.lua.LuaNameSpace]
        public static void SetMovieLabel(long id, int index)
        {
            IModelEntity target = id_to_entity(id);
            if (target == null) return;
            target.missionSymbol = index;
        }

        /// <summary>
        /// A model entity provides the dialog as an attached NpcDialogData_Dll; other scene objects
        /// are searched for it as a child component. Returns null when neither exists.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static XLua.LuaTable GetDialog(long id)
        {
            var target = id_to_entity<ISceneObject>(id);
            if (target == null) return null;
            var model = target as IModelEntity;
            var dialog = model != null
                ? model.GetAttach<NpcDialogData_Dll>()
                : target.GetComponentInChildren<NpcDialogData_Dll>();
            return dialog == null ? null : dialog.GetData();
        }

        [pure.lua.LuaNameSpace]
        public static bool CanTeleportUse(long id)
        {
            var self = SceneCenter.followTarget as IModelEntity;
            if (self == null) return false;
            var target = id_to_entity<ISceneObject>(id);
            if (target == null)
            {
                Debug.LogError("no teleport");
                return false;
            }

            var teleport = target.GetComponentInChildren<Teleport_Dll>();
            // Unity's bool conversion makes a missing or destroyed Teleport_Dll count as false
            // before IsAvailable is checked for the player.
            return teleport && teleport.IsAvailable(self);
        }

        [pure.lua.LuaNameSpace]
        public static void SetTeleportActive(long id, bool val)
        {
            var target = id_to_entity<ISceneObject>(id);
            if (target == null) return;
            var teleport = target.GetComponentInChildren<Teleport_Dll>();
            if (teleport) teleport.activeValue = val;
        }

        /// <summary>
        /// The slot value for the given target type is returned as a long entity id; a missing
        /// entity gives 0.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static long GetTarget(long entity, int targetType)
        {
            var target = id_to_entity<IModelEntity>(entity);
            if (target == null) return 0;

            return (long) target.targets.GetSlot((TargetType) targetType);
        }

        /// <summary>
        /// The radius is a random point in horizontalRange plus the entity radius plus 0.5, for
        /// example range (1,3), random 0.5 and radius 0.5 give 2 + 0.5 + 0.5 = 3. The direction is
        /// a random angle in degrees around forward. Returns false with both points at zero only
        /// when the dropper is missing.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static bool CalcDropPosition(long dropper, Vector2 horizontalRange, out Vector3 src, out Vector3 dst)
        {
            src = Vector3.zero;
            dst = Vector3.zero;
            var target = id_to_entity<IModelEntity>(dropper);
            if (target == null) return false;
            src = target.position;
            float r = (Mathf.Lerp(horizontalRange.x, horizontalRange.y, target.nextRandom) + target.radius + .5f);
            float angle = target.nextRandom * 360;
            dst = src + VectorMath.Rotate(Vector3.forward, angle) * (r);
            if (target.navScene != null)
            {
                var scene = target.navScene;
                var angle_T = angle;
                // With a nav scene, candidate points on the same circle are checked from the
                // chosen angle in 30 degree steps (360 / 12 in integer math). The first passable
                // one wins; if none is passable, dst keeps the first random point.
                for (int i = 0; i <= 12; i++)
                {
                    var v = src + VectorMath.Rotate(Vector3.forward, angle_T) * (r);
                    if (scene.GetPassable(v))
                    {
                        dst = v;
                        break;
                    }

                    angle_T += 360 / 12;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the hit collection's break frame to the entity's current frame, marking this frame
        /// as the stun break point.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void UnlockStun(long entityId)
        {
            var target = id_to_entity<IModelEntity>(entityId);
            if (target == null) return;

            target.hitCollection.breakFrame = target.time.frame;
        }

        /// <summary>
        /// Returns 0 when either entity is missing and also when both ids resolve to the same
        /// entity.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static float Distance(long ida, long idb)
        {
            var one = id_to_entity<IModelEntity>(ida);
            var other = id_to_entity<IModelEntity>(idb);
            if (one == null || other == null || one == other) return 0;
            return one.DistanceTo(other);
        }

        [pure.lua.LuaNameSpace]
        public static void Dispose(long entityId)
        {
            var entity = id_to_entity(entityId);

            if (entity != null) entity.Dispose();
        }

        [pure.lua.LuaNameSpace]
        public static void ChangeRenderer(long id, RenderSlot[] slots)
        {
            var render = default(ChangeRender);
            render.Call(id, slots);
        }

        /// <summary>
        /// Converts the Lua table to a RenderSlot array and passes it to the same ChangeRender call
        /// as the array overload.
        /// </summary>
        public static void ChangeRenderer(long id, XLua.LuaTable slots)
        {
            var render = default(ChangeRender);
            render.Call(id, slots.Cast<RenderSlot[]>());
        }

        /// <summary>
        /// Two failure cases are logged apart: no instance registered for the id, and a registered
        /// entry that resolved to null. Make runs only when both checks pass.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void CreateNpcInstance(long id)
        {
            NpcInstance_Dll instance;
            if (!NpcInstance_Dll.TryGetInstance(id, out instance))
            {
                GlobalLogger.Warn(string.Format("npc instance {0:X8} lost", id));
                return;
            }

            if (instance == null)
            {
                GlobalLogger.Warn(string.Format("npc instance {0:x8} get, but bool is false ", id));
                return;
            }

            instance.Make();
        }

        /// <summary>
        /// Entities without an Aux_AutoMode attachment are skipped without a message, and
        /// GetAutoMode reads them as 0.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void SetAutoMode(long id, int val)
        {
            var entity = id_to_entity<IModelEntity>(id);
            if (entity == null) return;
            var mode = entity.GetAttach<Aux_AutoMode>();
            if (mode == null) return;
            mode.auto = (AutoMode) val;
        }

        [pure.lua.LuaNameSpace]
        public static int GetAutoMode(long id)
        {
            var entity = id_to_entity<IModelEntity>(id);
            if (entity == null) return 0;
            var mode = entity.GetAttach<Aux_AutoMode>();
            if (mode == null) return 0;
            return (int) mode.auto;
        }


        /// <summary>
        /// The type is checked against 0 to 255 before it is cast to EntityType. Switching is
        /// skipped while the player stands on terrain with the Safe flag. The switcher always looks
        /// for enemies.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void SwitchFocusTarget(int entitType, bool usePlaceSetting)
        {
            if (entitType < 0 || entitType >= 256) return;
            var self = SceneCenter.followTarget as IModelEntity;
            if (self == null) return;
            if ((self.terrain & TerrainLayer.Safe) != 0) return;
            var logic = new FocusTargetSwitcher()
            {
                entityType = (EntityType) entitType,
                self = self,
                usePlaceSetting = usePlaceSetting,
                relation = Relation.Enemy
            };

            logic.Execute();
        }

        /// <summary>
        /// Registers the table as a scene input lock. UnlockSceneIO must get the same table back to
        /// remove it.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void LockSceneIO(XLua.LuaTable locker)
        {
            LuaSceneLocker.Add(locker);
        }

        [pure.lua.LuaNameSpace]
        public static void UnlockSceneIO(XLua.LuaTable locker)
        {
            LuaSceneLocker.Remove(locker);
        }

        /// <summary>
        /// The owner id is stored only when the entity's data is an Aux_ServerData; other entities
        /// are left unchanged.
        /// </summary>
        [pure.lua.LuaNameSpace]
        public static void BindOwner(long id, long follow)
        {
            var entity = EntityManager.Find<IModelEntity>(id);
            if (entity == null) return;
            var data = entity.data as Aux_ServerData;
            if (data == null) return;
            data.owner = follow;
        }
    }
}
