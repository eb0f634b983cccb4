/*
 * A static bridge with two directions. Lua calls the public methods, passing entity ids. Each
 * method resolves the id to an IModelEntity, builds the matching buff, skill or renderer object
 * from the arguments, and attaches it or queues it on that entity. The blacklisted methods at the
 * end go the other way, letting C# call three functions of the Lua "buff_bridge" table. That table
 * and its functions are fetched lazily on first use and dropped when Lua reloads.
 */
using game.mono.data;
using game.ai.auxliliary;
using game.ai.entity;
using pure.lua;
using XLua;
using pure.utils.animation;
using pure.utils.color;
using UnityEngine;
using pure.utils.debug;
using Debugger = pure.utils.debug.GlobalLogger;
using game.manager;
using pure.stateMachine;

namespace game.lua
{
    /// <summary>
    /// this class is designed as a bridge between lua and c#.
    /// methods here were called by lua.(defined in each lua scripts)
    /// </summary>
    [LuaCallCSharp]
    [LuaNameSpace]
    public static class BridgeCallBuff
    {
        #region interface
        /// <summary>
        /// Shared lookup for every entry point. On a miss it logs a warning and returns null, and
        /// each caller returns at once, so a Lua call with a stale or unknown id does nothing.
        /// </summary>
        static IModelEntity id_to_entity(long entityId)
        {
            var entity = EntityManager.Find<IModelEntity>(entityId);
            if(entity == null){
                // The id is logged in hexadecimal, so 255 appears as FF.
                Debugger.Warn($"entity : {entityId:X} is not find");
                return null;
            }
            return entity;
        }
        #region buff
        [LuaNameSpace]
        public static void ShowBuff(long entityId, long buffId, string prefab, string bone, double duetime)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // The renderer is keyed by buffId, the same key HideBuff later passes to
            // BuffCollection.Remove.
            var render = new BuffRenderer(buffId, prefab, bone, duetime);
            entity.Attach(render);
        }
        [LuaNameSpace]
        public static void HideBuff(long entityId, long buffId)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            BuffCollection.Remove(entity, buffId);
        }
        [LuaNameSpace]
        public static void ExpendBuff(long entityId, long buffId, double due)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // Scans every attachment by index and skips those that are not IAuxBuff. Every buff
            // with a matching buffId is extended, not just the first.
            for(var i = 0; i < entity.countAttaches; ++i){
                var aux = entity.GetAttachAt(i) as IAuxBuff;
                if(aux != null && aux.buffId == buffId){
                    aux.ExpendTime(due);
                }
            }
        }
        #endregion
        #region behavior_control
        //控制行为树
        [LuaNameSpace]
        public static void AddBuffControl(long entityId, long buffId, double due, int code)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // A C# enum cast accepts any int, so a code with no named BuffControlMode member is
            // passed on unchecked.
            var mode = (BuffControlMode) code;
            var buff = new AuxBuff_Control(buffId, due, mode);
            entity.Attach(buff);
        }
        //控制行为树开关
        [LuaNameSpace]
        public static void AddBlockBuffControl(long entityId, long buffId, double due, int code)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // Same decoding as AddBuffControl, but the mode goes to the block variant, which
            // switches the behavior tree rather than steering it.
            var mode = (BuffControlMode)code;
            var buff = new AuxBuff_BlockControl(buffId, due, mode);
            entity.Attach(buff);
        }
        //控制视线
        [LuaNameSpace]
        public static void AddSightMask(long entityId, long buffId, double due, Vector2 range)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // The constructor takes range before due, the reverse of this method's parameter
            // order.
            var buff = new AuxBuff_SightMask(buffId, range, due);
            entity.Attach(buff);
        }
        [LuaNameSpace]
        public static void BreakOnHit(long entityId, long buffId, double due)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            var buff = new AuxBuff_BreakOnHit(buffId, due);
            entity.Attach(buff);
        }
        #endregion
        #region animator
        /// <summary>
        /// Sets the animator parameter
        /// </summary>
        [LuaNameSpace]
        public static void SetAnimator(long entityId, long buffId, int name, int type, float value, double due)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // The name argument is an int hash rather than a string; Lua can get one from
            // GetAnimatorHash below.
            var val = new AuxBuff_SetAnimator(buffId, name, type, value, due);
            entity.Attach(val);
        }
        [LuaNameSpace]
        public static int GetAnimatorHash(string name)
        {
            // Lets Lua convert a parameter name once and then pass the int to SetAnimator.
            return AnimatorType.GetHash(name);
        }
        #endregion
        #region color
        [LuaNameSpace]
        public static void SetColor(long entityId, long buffId, int value, double due)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // The packed int is unpacked by ColorUtils.IntToColor; this method does not check its
            // range.
            var color = ColorUtils.IntToColor(value);
            var val = new AuxBuff_Color(buffId, due, color);
            entity.Attach(val);
        }
        [LuaNameSpace]
        public static void SetForceColor(long entityId, long buffId, int value, double due)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            var color = ColorUtils.IntToColor(value);
            // Same path as SetColor, but builds an AuxBuff_ForceColor.
            var val = new AuxBuff_ForceColor(buffId, due, color);
            entity.Attach(val);
        }
        #endregion
        #region aggressive
        [LuaNameSpace]
        public static void SetRelation(long entityId, long buffId, int value, double due)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // The int is cast straight to Relation, so out-of-range values are not rejected here.
            var val = new AuxBuff_Relation(buffId, due, (Relation)value);
            entity.Attach(val);
        }
        #endregion
        #region properites
        [LuaNameSpace]
        public static void SetProperties(long entityId, long buffId, double due, LuaTable data)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // The Lua table is handed to the buff unread; how its fields are interpreted is left
            // to AuxBuff_Properites.
            var val = new AuxBuff_Properites(buffId, data, due);
            entity.Attach(val);
        }
        [LuaNameSpace]
        public static void SetThink(long entityId, long buffId, double due, int phase, string assets)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // The phase int is cast to ThinkPhase, and the assets string is forwarded unchanged.
            var val = new AuxBuff_ThinkTree(buffId, due, (game.ai.personality.ThinkPhase)phase, assets);
            entity.Attach(val);
        }
        [LuaNameSpace]
        public static void AddSpeedBuff(long entityId, long buffId, float ceoff, double duetime)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // The constructor takes the duration before the coefficient.
            var aux = new AuxBuff_Speed(buffId, duetime, ceoff);
            entity.Attach(aux);
        }
        [LuaNameSpace]
        public static void AddWindzone(long entityId, long buffId, double due, Vector2 dir, float force)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            var aux = new AuxBuff_Windzone(buffId, due, dir, force);
            entity.Attach(aux);
        }
        [LuaNameSpace]
        public static void AddSceneFx(long entityId, long buffId, double due, Vector2 dir, string prefab)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            var aux = new AuxBuff_SceneFx(buffId, due, dir, prefab);
            entity.Attach(aux);
        }
        #endregion
        #region hit
        [LuaNameSpace]
        /// <summary>
        /// skip hit (by duetime)
        /// </summary>
        public static void SkipHit(long entityId, double duetime)
        {
            var entity = id_to_entity(entityId);
            if(entity == null) return;
            // This creates no attachment. It overwrites skipHitDuetime on the entity's
            // buffCollection, so a second call replaces the first value rather than adding to it.
            entity.buffCollection.skipHitDuetime = duetime;
        }
        #endregion
        #region execute
        [LuaNameSpace]
        /// <summary>
        /// Enters to be executed
        /// to be executed,character needs an Executor
        /// who stand behind of the one be executed .
        /// </summary>
        public static void EnterExecute(long entityId, long owner)
        {
            var self = id_to_entity(entityId);
            if(self == null) return;
            // Both ids must resolve. If the executor is missing, the entity's mode and targets
            // stay untouched.
            var other = id_to_entity(owner);
            if(other == null) return;
            // The mode is switched and the executor is stored as a target together, so the Execute
            // mode always has an Executor entry.
            self.mode = ActionMode.Execute;
            self.targets.Set(TargetType.Executor, other);
        }
        #endregion
        #region skill
        [LuaNameSpace]
        /// <summary>
        /// omit player1 or player2, player push him attack immediately
        /// if player1 equals player2 , player battle with all
        /// </summary>
        public static void PlaySkill(long sideA, long sideB, game.ai.machine.vo.IAttackSource source)
        {
            var aSide = id_to_entity(sideA);
            // bSide is null when both ids are equal or sideB is -1; for example, PlaySkill(5, 5,
            // src) never looks sideB up. A failed lookup also yields null. This runs before the
            // aSide check, so a missing sideB is logged even when aSide is missing too.
            var bSide = sideA == sideB || sideB == -1 ? null : id_to_entity(sideB);
            if(aSide == null) return;
            var vo = new game.ai.machine.vo.AttackVO(source, true, game.ai.machine.vo.AttackVoInfoType.FullInfo);
            // If the attack data could not be built, nothing is attached.
            if(vo.error) return;
            // The skill is attached to side A with a possibly null opponent.
            var aux = new Aux_Skill(vo, bSide);
            aSide.Attach(aux);
        }
        [LuaNameSpace]
        public static void PushSkill(long sideA, long sideB, game.ai.machine.vo.IAttackSource source)
        {
            var aSide = id_to_entity(sideA);
            // Same opponent rule as PlaySkill.
            var bSide = sideA == sideB || sideB == -1 ? null : id_to_entity(sideB);
            if(aSide == null) return;
            var vo = new game.ai.machine.vo.AttackVO(source, true, game.ai.machine.vo.AttackVoInfoType.FullInfo);
            if(vo.error) return;
            // Unlike PlaySkill, the attack is queued on attackCollection instead of being
            // attached, and it is marked to fire at an assigned position.
            vo.type = game.ai.machine.vo.FireLocation.AssignPosition;
            if(bSide != null){
                vo.target = bSide;
                // Target and position come from bSide at call time. With no bSide, they keep
                // whatever values the AttackVO constructor set.
                vo.position = bSide.position;
            }
            aSide.attackCollection.Add(vo);
        }
        #endregion
        #region shield
        /// <summary>
        /// add a shield(黄钟罩)
        /// </summary>
        [LuaNameSpace]
        public static void AddShield(long sideA, long buffId, double due, LuaTable setting)
        {
            var eA = id_to_entity(sideA);
            if(eA == null) return;
            // The setting table is forwarded unread to AuxBuff_Shield.
            var shield = new AuxBuff_Shield(buffId, due, setting);
            eA.Attach(shield);
        }
        /// <summary>
        /// add a gold bell
        /// </summary>
        [LuaNameSpace]
        public static void AddGoldBell(long sideA, long buffId, double due, LuaTable setting)
        {
            var eA = id_to_entity(sideA);
            if(eA == null) return;
            // Same pattern as AddShield, using AuxBuff_GoldBell.
            var bell = new AuxBuff_GoldBell(buffId, due, setting);
            eA.Attach(bell);
        }

        /// <summary>
        /// add anti hit buff
        /// </summary>
        [LuaNameSpace]
        public static void AddAntiHit(long sideA, long buffId, double due, float anitHit)
        {
            var eA = id_to_entity(sideA);
            if(eA == null) return;
            // The anti-hit value is forwarded as given.
            var antiHit = new AuxBuff_AnitHit(buffId, due, anitHit);
            eA.Attach(antiHit);
        }
        #endregion
        #endregion

        #region lua_routine 

        /// <summary>
        /// Cached handles to functions in the Lua buff_bridge table, filled by ensure_manager.
        /// s_bridge doubles as the flag that they are loaded.
        /// </summary>
        static LuaFunction set_buff_mode;
        static LuaFunction set_sight_mask;
        static LuaFunction set_slot_lock;
        static LuaTable s_bridge = null;

        static BridgeCallBuff()
        {
            // Unsubscribing first guarantees on_lua_clean is registered only once.
            LuaManager.onPreReload -= on_lua_clean;
            LuaManager.onPreReload += on_lua_clean;
        }
        static void on_lua_clean()
        {
            // Disposing and clearing the table before a reload makes the next ensure_manager fetch
            // it again. The ref fields below are then reassigned through GetBridge.
            s_bridge?.Dispose();
            s_bridge = null;
        }
        #endregion


        #region instructions

        static void ensure_manager()
        {
            // s_bridge is tested as a condition, so once it is set the lookup is skipped.
            if(s_bridge) return;
            // A missing buff_bridge script is treated as fatal and surfaces as an exception in the
            // C# caller.
            if(!LuaManager.TryGet("buff_bridge", out s_bridge))
                throw new System.Exception($"[{"buff_bridge"}.lua] lost");
            LuaManager.GetBridge(s_bridge, "setBuffMode", ref set_buff_mode);
            LuaManager.GetBridge(s_bridge, "setSightMask", ref set_sight_mask);
            LuaManager.GetBridge(s_bridge, "setSlotLock", ref set_slot_lock);
        }

        /// <summary>
        /// BlackList keeps these methods out of XLua's generated bindings, so only C# calls them.
        /// The mode is passed to Lua as its int value.
        /// </summary>
        [BlackList]
        public static void SetMode(long entity, BuffControlMode mode)
        {
            ensure_manager();
            set_buff_mode.Action<long, int>(entity, (int)mode);
        }
        [BlackList]
        public static void SetSightMask(long entity, bool sightMask)
        {
            ensure_manager();
            // Forwards the flag to the Lua setSightMask function.
            set_sight_mask.Action<long, bool>(entity, sightMask);
        }
        [BlackList]
        public static void SetSlotLock(long entity, int slots)
        {
            ensure_manager();
            // The slots int is forwarded unchanged to the Lua setSlotLock function.
            set_slot_lock.Action<long, int>(entity, slots);
        }
        #endregion
    }
}
