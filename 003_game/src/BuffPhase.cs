/*
 * Lists the points in a buff's life at which its effects can run, each with an explicit integer
 * value. Values sit in spaced bands with gaps between them, so new entries can go in without
 * renumbering. Any code or data that stores or compares a phase by its number depends on these
 * values staying fixed.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum BuffPhase
            {
                /// <summary>
                /// OnEnter is 1, not 0, so a default-initialised BuffPhase matches no named member.
                /// </summary>
                OnEnter         = 1,

                OnAdded         = 10,

                OnFire          = 110, //移动

                OnFireDone      = 120,

                OnUpdate        = 210, //移动过程中 switch arc 处理是有OnFireDone

                OnShieldBroken  = 220,
   
                /// <summary>
                /// Set to 221, one above OnShieldBroken, so the two shield cases stay next to each
                /// other in the 2xx band.
                /// </summary>
                OnTargetShieldBroken  = 221,
                
                HitPoint        = 305, //点位攻击信息计算

                OnAttackInfo    = 310, //预起始技能攻击数据信息

                OnAttack = 350,

                /// <summary>
                /// OtherAttack0 to OtherAttack2 take the consecutive values 351 to 353, directly
                /// after OnAttack at 350.
                /// </summary>
                OtherAttack0    = 351,

                OtherAttack1    = 352,

                OtherAttack2    = 353,

                OnFight         = 380,

                OnHitInfo       = 410,

                OnHit           = 450,

                OnRebound       = 460,

                OnPerfectDodge  = 461,

                OnTriggerEquip  = 470,

                BeforeKill      = 510,

                OnRebirth       = 520, //无法收尾

                OnKill          = 550,

                OnTargetKilled  = 560, //刺客，target会被立即回收池化，所以OnKilled事件不起作用

                OnExit          = 610, //退出

                OnSkillCd       = 700, //开始冷却计算

                OnMissionLoot   = 800, //任务中拾取掉落

                OnEnterScene    = 900,

                OnEnterMainField = 950,

                OnDeathPunish   = 960 , //死亡惩罚处理

                /// <summary>
                /// Values from 2000 upward lie well above the combat phases, which end with
                /// OnDeathPunish at 960.
                /// </summary>
                OnSubmitRepeatLootReward = 2000,

                OnClickBuilding = 2001,

                OnRandomMission  = 3000,

                OnGetPickRange  = 4000,

                OnDrop          = 4001,

                OnPickDrop      = 4002,

                OnSummonAssistant   = 4003, //召唤助手

                OnNpcSelectedCall   = 5000, //NPC获得焦点时

                OnUseProps          = 6000, // 使用道具

                /// <summary>
                /// Highest value in the enum, at 7000.
                /// </summary>
                OnAllLightShieldBroken = 7000    //团灭后

            }
        }
    }
}
