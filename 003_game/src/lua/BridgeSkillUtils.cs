/*
 * Relays skill, buff and combat requests from the engine to functions of the "skill_bridge" script
 * module and returns their results in engine types. Every public method first calls ensure_lua,
 * which binds all the function fields at once and reuses them until a script reload. A script
 * reload clears the module table so that the next call binds again. Methods that look up a skill
 * share one pattern: a null source from the script means failure, and any other source is wrapped
 * in an AttackVO whose error flag decides the result.
 */
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine;
using game.ai.machine.vo;
using game.manager;
using pure.lua;
using UnityEngine;
using XLua;

namespace game.lua
{
    public static class BridgeSkillUtils
    {
        /// <summary>
        /// The bindings are shared by every method and filled only by ensure_lua. Only notify_fire,
        /// notify_notarget and must_target are tested before use; the rest are called directly.
        /// </summary>
        static LuaFunction tryget_skill;
        static LuaFunction fetch_continueskill;
        static LuaFunction try_op_attack_vo;
        static LuaFunction try_op_skill;
        static LuaFunction try_auto_skill;
        static LuaFunction get_or_create_temp_skill;
        static LuaFunction create_next_skill;
        static LuaFunction notify_fire;
        static LuaFunction notify_notarget;
        static LuaFunction start_fire;
        static LuaFunction get_anim_index;
        static LuaFunction get_prev_fire_time;
        static LuaFunction add_temp_buff;
        static LuaFunction add_buff;
        static LuaFunction remove_buff;
        static LuaFunction fight;
        static LuaFunction calc_anim_index;
        static LuaFunction add_runtime_property;
        static LuaFunction set_runtime_property;
        static LuaFunction set_combo;
        static LuaFunction call_buff;
        static LuaFunction call_fightevent;
        static LuaFunction call_building_buff;
        static LuaFunction on_firedone;
        static LuaFunction execute_buff;
        static LuaFunction check_dodge;
        static LuaFunction set_shield_on;
        static LuaFunction clear_skill_cd;
        static LuaFunction clear_skill_cd_on_slot;
        static LuaFunction set_skill_extra_cd;
        static LuaFunction must_target;
        /// <summary>
        /// The loaded module table, and the marker that the bindings are filled; on_lua_clean
        /// resets it to null.
        /// </summary>
        static LuaTable s_bridge;

        static BridgeSkillUtils()
        {
            // Removing the handler before adding it keeps exactly one subscription on onPreReload.
            LuaManager.onPreReload -= on_lua_clean;
            LuaManager.onPreReload += on_lua_clean;
        }

        private static void on_lua_clean()
        {
            // Disposing and clearing the table makes ensure_lua bind every field again from the
            // reloaded module, so calls after a reload reach the new functions rather than the old
            // ones.
            s_bridge?.Dispose();
            s_bridge = null;
        }

        /// <summary>
        /// Binds lazily on first use. If the module cannot be found, it throws, so every bridge
        /// call fails loudly rather than running with empty bindings.
        /// </summary>
        static void ensure_lua()
        {
            if (s_bridge) return;
            if (!LuaManager.TryGet("skill_bridge", out s_bridge))
                throw new System.Exception("skill_bridge.lua lost");

            // Each GetBridge call stores the script function of the given name into the field
            // passed by ref; the script names are camelCase and differ from the field names.
            LuaManager.GetBridge(s_bridge, "tryGetSkill", ref tryget_skill);
            LuaManager.GetBridge(s_bridge, "fetchContinueSkill", ref fetch_continueskill);
            LuaManager.GetBridge(s_bridge, "tryOpAttackVo", ref try_op_attack_vo);
            LuaManager.GetBridge(s_bridge, "tryOpSkill", ref try_op_skill);
            LuaManager.GetBridge(s_bridge, "tryAutoSkill", ref try_auto_skill);
            LuaManager.GetBridge(s_bridge, "getOrCreateTempSkill", ref get_or_create_temp_skill);
            LuaManager.GetBridge(s_bridge, "createNextSkill", ref create_next_skill);
            LuaManager.GetBridge(s_bridge, "startFire", ref start_fire);
            LuaManager.GetBridge(s_bridge, "notifyFire", ref notify_fire);
            LuaManager.GetBridge(s_bridge, "onFireDone", ref on_firedone);
            LuaManager.GetBridge(s_bridge, "getAnimIndex", ref get_anim_index);
            LuaManager.GetBridge(s_bridge, "getPrevFireTime", ref get_prev_fire_time);
            LuaManager.GetBridge(s_bridge, "addTempBuff", ref add_temp_buff);
            LuaManager.GetBridge(s_bridge, "addBuff", ref add_buff);
            LuaManager.GetBridge(s_bridge, "executeBuff", ref execute_buff);
            LuaManager.GetBridge(s_bridge, "fight", ref fight);
            LuaManager.GetBridge(s_bridge, "calcAnimIndex", ref calc_anim_index);
            LuaManager.GetBridge(s_bridge, "addRuntimeProperty", ref add_runtime_property);
            LuaManager.GetBridge(s_bridge, "setRuntimeProperty", ref set_runtime_property);
            LuaManager.GetBridge(s_bridge, "setCombo", ref set_combo);
            LuaManager.GetBridge(s_bridge, "callBuff", ref call_buff);
            LuaManager.GetBridge(s_bridge, "callFightEvent", ref call_fightevent);
            LuaManager.GetBridge(s_bridge, "callBuildingBuff", ref call_building_buff);
            LuaManager.GetBridge(s_bridge, "checkDodge", ref check_dodge);
            LuaManager.GetBridge(s_bridge, "setShieldOn", ref set_shield_on);
            LuaManager.GetBridge(s_bridge, "clearSkillCd", ref clear_skill_cd);
            LuaManager.GetBridge(s_bridge, "clearSkillCdOnSlot", ref clear_skill_cd_on_slot);
            LuaManager.GetBridge(s_bridge, "setExtraSkillCD", ref set_skill_extra_cd);
            LuaManager.GetBridge(s_bridge, "removeBuff", ref remove_buff);
            LuaManager.GetBridge(s_bridge, "notifyNoTarget", ref notify_notarget);
            LuaManager.GetBridge(s_bridge, "mustTarget", ref must_target);
        }

        /// <summary>
        /// vo stays null when the script returns no source. When a source comes back, vo is always
        /// set, even if the result is false because vo.error is set.
        /// </summary>
        public static bool TryGetSkill(SkillRetrieverInfo info, out AttackVO vo)
        {
            ensure_lua();
            vo = null;
            var src = tryget_skill.Func<SkillRetrieverInfo, IAttackSource>(info);
            if (src == null) return false;
            // Wraps the source with the flag true and full info, the same as FetchContinueSkill,
            // GetOrCreateTempSkill and CreateNextVO.
            vo = new AttackVO(src, true, AttackVoInfoType.FullInfo);
            return !vo.error;
        }
        public static bool FetchContinueSkill(SkillRetrieverInfo info, out AttackVO vo)
        {
            ensure_lua();
            vo = null;
            var src = fetch_continueskill.Func<SkillRetrieverInfo, IAttackSource>(info);
            if (src == null) return false;
            vo = new AttackVO(src, true, AttackVoInfoType.FullInfo);
            return !vo.error;
        }

        public static void SetExtraSkillCD(IAttackSource src, float cd)
        {
            ensure_lua();
            set_skill_extra_cd.Action(src, cd);
        }

        /// <summary>
        /// The script receives the operation; the source is wrapped with the flag false and full
        /// info. TryOptSkill differs only by asking for simple info.
        /// </summary>
        public static bool TryOptAttackVO(OperationVO info, out AttackVO vo)
        {

            ensure_lua();
            vo = null;
            var src = try_op_attack_vo.Func<OperationVO, IAttackSource>(info);
            if (src == null) return false;
            vo = new AttackVO(src, false, AttackVoInfoType.FullInfo);
            return !vo.error;
        }

        public static bool TryOptSkill(OperationVO info, out AttackVO vo)
        {
            ensure_lua();
            vo = null;
            var src = try_op_skill.Func<OperationVO, IAttackSource>(info);
            if (src == null) return false;
            vo = new AttackVO(src, false, AttackVoInfoType.SimpleInfo);
            return !vo.error;
        }

        /// <summary>
        /// enemy and ally are passed through unchanged as counts or ids chosen by the caller. The
        /// source is wrapped with the flag true and simple info.
        /// </summary>
        public static bool TryAutoSkill(long id, int enemy, int ally, out AttackVO vo)
        {
            ensure_lua();
            vo = null;
            var src = try_auto_skill.Func<long, int, int, IAttackSource>(id, enemy, ally);
            if (src == null) return false;
            vo = new AttackVO(src, true, AttackVoInfoType.SimpleInfo);
            return !vo.error;
        }

        public static bool NotifyFire(AttackSkillMessage msg)
        {
            ensure_lua();
            // An unbound notifyFire makes this return false without calling the script.
            return notify_fire && notify_fire.Func<AttackSkillMessage, bool>(msg);
        }

        public static bool GetOrCreateTempSkill(int skillId, out AttackVO vo)
        {
            ensure_lua();
            vo = null;
            var src = get_or_create_temp_skill.Func<int, IAttackSource>(skillId);
            if (src == null) return false;
            vo = new AttackVO(src, true, AttackVoInfoType.FullInfo);
            return !vo.error;
        }

        public static bool CreateNextVO(long entityId, int skillId, out AttackVO vo)
        {
            ensure_lua();
            // vo is null on a null source; otherwise the rule of TryGetSkill applies.
            ensure_lua();
            vo = null;
            var src = create_next_skill.Func<long, int, IAttackSource>(entityId, skillId);
            if (src == null) return false;
            vo = new AttackVO(src, true, AttackVoInfoType.FullInfo);
            return !vo.error;
        }

        public static void StartFire(long entityId, IAttackSource sk, double fireTime)
        {
            ensure_lua();
            start_fire.Action(entityId, sk, fireTime);
        }

        public static void OnFireDone(long host, IAttackSource src)
        {
            ensure_lua();
            on_firedone.Action(host, src);
        }

        /// <summary>
        /// interval and max are passed through untouched; the index that comes back is whatever
        /// calcAnimIndex computes.
        /// </summary>
        public static int CalcAnimIndex(long entityId, IAttackSource sk, float interval, int max)
        {
            ensure_lua();
            return calc_anim_index.Func<long, IAttackSource, float, int, int>(entityId, sk, interval, max);
        }

        public static int GetAnimIndex(long entityId, IAttackSource sk)
        {
            ensure_lua();
            return get_anim_index.Func<long, IAttackSource, int>(entityId, sk);
        }

        public static double GetPrevFireTime(long entityId, IAttackSource sk)
        {
            ensure_lua();
            return get_prev_fire_time.Func<long, IAttackSource, double>(entityId, sk);
        }

        public static void AddTempBuff(long entityId, int buffId)
        {
            ensure_lua();
            add_temp_buff.Action(entityId, buffId);
        }

        /// <summary>
        /// Returns the number that the script's addBuff produces. The name RemoveBuff's
        /// buffInstanceId suggests that the value is meant for that call.
        /// </summary>
        public static long AddBuff(FxBuffVO vo)
        {
            ensure_lua();
            return add_buff.Func<FxBuffVO, long>(vo);
        }

        public static void RemoveBuff(long entityId, long buffInstanceId)
        {
            ensure_lua();
            remove_buff.Action(entityId, buffInstanceId);
        }

        public static void SetShieldOn(long entityId, bool val)
        {
            ensure_lua();
            set_shield_on.Action(entityId, val);
        }

        public static FightResult ExcuteBuff(long sideA, long sideB, int buffId, BuffExecuteReason reason)
        {
            ensure_lua();
            // The enum is cast to int because the script function receives a plain number.
            return execute_buff.Func<long, long, int, int, FightResult>(sideA, sideB, buffId, (int)reason);
        }

        public static void ClearSkillCd(long entityId, IAttackSource sk)
        {
            ensure_lua();
            clear_skill_cd.Action(entityId, sk);
        }

        public static void ClearSkillCdOnSlot(long entityId, int slot, int mode)
        {
            ensure_lua();
            clear_skill_cd_on_slot.Action(entityId, slot, mode);
        }

        /// <summary>
        /// This overload builds the script arguments from the engine values. The LuaTable overload
        /// below calls the same fight function with a single table argument.
        /// </summary>
        public static void Fight(long hostId, long targetId, IAttackSource src, DamageCalc calc, out FightResult result)
        {
            ensure_lua();
            result = fight.Func<long, long, IAttackSource, DamageCalc, FightResult>(hostId, targetId, src, calc);
        }
        /// <summary>
        /// call lua's fight directly.must construct input by luaenv,call for combat reaction usually
        /// 直接调用lua战斗接口，需要使用luaenv构建input，通常用于反应技能
        /// </summary>
        public static void Fight(LuaTable hitInput, out FightResult result)
        {
            ensure_lua();
            result = fight.Func<LuaTable, FightResult>(hitInput);
        }
        public static void CallBuff(long self, long other, BuffPhase phase, IAttackSource sk)
        {
            ensure_lua();
            // BuffPhase is passed as its int value. CallFightEvent takes the phase as an int
            // already and passes it unchanged.
            call_buff.Action(self, other, (int)phase, sk);
        }

        public static void CallFightEvent(long self, long other, int phase, IAttackSource sk)
        {
            ensure_lua();
            call_fightevent.Action(self, other, phase, sk);
        }

        public static void CallBuildBuff(long npcId, BuffPhase phase)
        {
            ensure_lua();
            call_building_buff.Action(npcId, (int)phase);
        }

        public static void AddRuntimeProperty(long entityId, int property, float val, bool percent)
        {
            ensure_lua();
            add_runtime_property.Action(entityId, property, val, percent);
        }

        public static void SetRuntimeProprty(long entityId, int property, float val, bool percent)
        {
            ensure_lua();
            set_runtime_property.Action(entityId, property, val, percent);
        }

        public static bool SetCombo(long entityId, int slot, ComboVO[] skills)
        {
            ensure_lua();
            // The script returns an int, and only exactly 1 counts as success; for example, 0 or 2
            // both give false.
            return set_combo.Func<long, int, ComboVO[], int>(entityId, slot, skills) == 1;
        }

        public static bool CheckDodge(long attackId, long targetId)
        {
            ensure_lua();
            return check_dodge.Func<long, long, bool>(attackId, targetId);
        }

        public static void NotifyNoTarget()
        {
            ensure_lua();
            // Does nothing if the module has no notifyNoTarget function.
            if (notify_notarget != null) notify_notarget.Action();
        }

        public static bool MustTarget(long sk)
        {
            ensure_lua();
            // Gives false when mustTarget is not bound.
            return must_target != null && must_target.Func<long, bool>(sk);
        }
    }
}
