/*
 * Holds the string keys that name node types in fire-effect trees. They cover composite and
 * decorator nodes, actions, emitters, bullet behaviours, bullet placement, target search, hit
 * checks, buff steps, screen effects, input and collect steps. Each key is a compile-time
 * constant, so any code or data that names a node must use the exact text. The prefixes fx:, fxb:,
 * fbx: and fcx: are all part of the key.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            /// <summary>
            /// Contains only const fields. C# inlines const strings into each caller at compile
            /// time, so changing a value needs every referring assembly to be rebuilt.
            /// </summary>
            public static class FireFxType
            {
                public const string ROOT = "fx:root";
                /// <summary>
                /// The stored text is fx:seqence exactly as it reads here. Data has to use this
                /// text, not the constant's name.
                /// </summary>
                public const string SEQUENCE = "fx:seqence";
                public const string PARALLEL = "fx:parallel";
                public const string SELECTOR = "fx:selector";
                /// <summary>
                /// Written in camel case as fx:parallelSelector, while keys such as fx:never_stop
                /// use underscores. The two styles cannot be unified without changing the data that
                /// names them.
                /// </summary>
                public const string PARALLEL_SELECTOR = "fx:parallelSelector";

                public const string REPEAT = "fx:repeat";
                public const string NEVER_STOP = "fx:never_stop";

                public const string TIME = "fx:time";
                /// <summary>
                /// A key separate from fx:time; the two are told apart only by their full text.
                /// </summary>
                public const string BREAK_TIME = "fx:break_time";

                public const string RANDOM = "fx:random";

                /// <summary>
                /// The value ends in untilSucess, and data must match it letter for letter.
                /// </summary>
                public const string UNTIL_SUCCESS = "fx:untilSucess";
                public const string UNTIL_FAILURE = "fx:untilFailure";

                /// <summary>
                /// Shares the lookAt suffix with BULLET_LOOKAT, which is fxb:lookAt. Only the
                /// prefix tells this action from the bullet behaviour.
                /// </summary>
                public const string ACT_LOOKAT = "fx:lookAt";
                public const string ACT_LOOKAT_TARGET = "fx:lookAtTarget";

                public const string ACT_CORRECT_ORIENT = "fx:correctOrient";
                public const string ACT_STOP_CAM_FOLLOW = "fx:stopCameraFollow"; //暂时停止摄像机跟随

                /// <summary>
                /// fx:aux_anim below does not begin with fx:anim, so the main and auxiliary
                /// animation keys never overlap.
                /// </summary>
                public const string ACT_ANIMATION = "fx:anim";
                public const string ACT_CHANGE_WEAPON = "fx:change_weapon";
                public const string ACT_PUSH = "fx:push";
                public const string ACT_PULL = "fx:pull";
                public const string ACT_MOVE = "fx:move";
                /// <summary>
                /// fx:move is a prefix of fx:move_collide, so only a whole-string comparison tells
                /// the two apart.
                /// </summary>
                public const string ACT_MOVE_COLLIDE = "fx:move_collide";

                public const string ACT_TURN_ORIENT = "fx:turnorient";

                /// <summary>
                /// This key, fx:iomovewatcher and fx:controlorient are written with no separator
                /// between words.
                /// </summary>
                public const string ACT_CONTROL_MOVE = "fx:controlmove";
                public const string ACT_IO_MOVE_WATCHER = "fx:iomovewatcher";
                public const string ACT_CONTROL_ORIENT = "fx:controlorient";

                public const string ACT_HIT_REBOUND = "fx:hitrebound";

                public const string ACT_SHIELD = "fx:shield";

                public const string ACT_SKILL_PROTECT = "fx:skillprotect";

                /// <summary>
                /// The three cooldown keys, mark_cd_clear_flag, clear_prev_skill_cd and
                /// clear_cd_on_slot, are distinct strings with no shared stem beyond fx:.
                /// </summary>
                public const string ACT_MARK_CD_CLEAR_FLAG = "fx:mark_cd_clear_flag";

                public const string ACT_CLEAR_PREV_SKILL_CD = "fx:clear_prev_skill_cd";

                public const string ACT_CLEAR_CD_ON_SLOT = "fx:clear_cd_on_slot";

                public const string ACT_HIT_BREAK = "fx:hitbreak";

                public const string ACT_LIMIT_ATTACK_ORIENT = "fx:limit_attack_orient";

                public const string ACT_CHASE_MOVE = "fx:chase_move";

                public const string ACT_MOVE_TO_TARGET = "fx:moveToTarget";

                /// <summary>
                /// An action key with the fx: prefix, distinct from the bullet tween key fxb:tween.
                /// </summary>
                public const string ACT_TWEEN_TO_TARGET = "fx:tweenToTarget";

                public const string ACT_WAIT_HIT_DONE = "fx:waitHitDone"; //等击中事件完成

                public const string SOUND = "fx:sound";
                public const string ACT_AUX_ANIMATION = "fx:aux_anim";
                /// <summary>
                /// fx:time_scale and fx:global_time_scale are separate keys, and the first text is
                /// not a prefix of the second.
                /// </summary>
                public const string ACT_TIMESCALE = "fx:time_scale";
                public const string ACT_GLOBAL_TIMESCALE = "fx:global_time_scale";

                /// <summary>
                /// fx:calc_anim_index, fx:get_anim_index and fx:action_index further down are three
                /// different keys.
                /// </summary>
                public const string ACT_CALC_ANIM_INDEX = "fx:calc_anim_index";

                public const string ACT_GET_ANIM_INDEX = "fx:get_anim_index";

                public const string ACT_SUMMON = "fx:summon";

                public const string ACT_UNLOCK_BULLET = "fx:unlock_bullet"; // 解锁技能子弹发射

                /// <summary>
                /// The constant is named SET_MODE, but its text is fx:npc_set_mode, and data uses
                /// the text.
                /// </summary>
                public const string SET_MODE = "fx:npc_set_mode"; 

                public const string ACT_FIRE_SKILL = "fx:fire_skill";

                public const string ACT_TAUNT = "fx:taunt";//嘲讽 改变客户端再整个技能过程中的目标

                /// <summary>
                /// The text is fx:set_skill_extra_cd, which includes the word skill that the
                /// constant name leaves out.
                /// </summary>
                public const string ACT_SET_EXTRA_CD = "fx:set_skill_extra_cd"; //smallUIEffect

                //emit
                public const string RANDOM_CURVE = "fx:randomcurve";
                /// <summary>
                /// The emitter keys fx:emit_normal, fx:emit_line and fx:emit_bounce, like
                /// RANDOM_CURVE above them, keep the fx: prefix, while bullet behaviour keys use
                /// fxb:.
                /// </summary>
                public const string EMITTER_NORMAL = "fx:emit_normal";
                public const string EMITTER_LINE = "fx:emit_line";
                public const string EMITTER_BOUNCE = "fx:emit_bounce";

                //bullet
                public const string BULLET_CREATE = "fxb:create";
                /// <summary>
                /// Most bullet behaviour keys from here on use fxb:, but several further down use
                /// fbx:. Both spellings must be kept as written.
                /// </summary>
                public const string BULLET_FLY = "fxb:fly";
                public const string BULLET_FLYSIN = "fxb:flysin";
                public const string BULLET_START_LIGHTEN = "fxb:startlighten";
                public const string BULLET_FALL = "fxb:fall";

                public const string BULLET_PLAY = "fxb:play";
                public const string BULLET_PARABOLA = "fxb:parabola";
                public const string BULLET_SEEK = "fxb:seek";
                public const string BULLET_TWIRL = "fxb:twirl"; //子弹缩放进行最后陷阱生成，这个在lua无法创建哦
                public const string BULLET_CREATE_TRAP = "fxb:createTrap";


                public const string BULLET_TWEEN = "fxb:tween";
                public const string BULLET_SCALE = "fxb:scale";
                /// <summary>
                /// fxb:bonefx here and fxb:fxchain below put fx at the other end of the word from
                /// their constant names.
                /// </summary>
                public const string BULLET_BONE = "fxb:bonefx";
                public const string BULLET_LOOKAT = "fxb:lookAt";
                public const string BULLET_CHAIN = "fxb:fxchain";
                public const string BULLET_FOLLOW = "fxb:follow";

                /// <summary>
                /// This key and the animation-move, dissolve and link-target keys below use fbx:,
                /// not fxb:.
                /// </summary>
                public const string BULLET_DISPOSE_WITH_RUNNER = "fbx:disposeWithRunner"; // 深生命周期同步

                /// <summary>
                /// A bullet behaviour key, different from the emitter key fx:emit_bounce.
                /// </summary>
                public const string BULLET_BOUNCE = "fxb:bounce";
                public const string BULLET_ANIMATION_MOVE = "fbx:animationmove"; //子弹根据动作轨迹移动
                public const string BULLET_DISSOLVE = "fbx:dissolve";

                public const string BULLET_LINK_TARGET = "fbx:link_target"; //子弹动态链接  如:盾牌等


                //fxb:screen_target
                public const string BULLET_SEARCH_TARGET = "fxb:screen_target"; //搜寻屏幕目标
                /// <summary>
                /// BULLET_SEARCH_TARGET above is fxb:screen_target, and SCREEN_TARGET below is
                /// fx:screen_target; they differ only in prefix.
                /// </summary>
                public const string BULLET_COLLIDE = "fxb:collide";
                
                public const string BULLET_LIFE = "fxb:life";
                /// <summary>
                /// The fetch-target and screen-seek keys also use fbx:.
                /// </summary>
                public const string BULLET_FETCH_TARGET = "fbx:fetchTarget";
                public const string BULLET_SCREEN_SEEK_TARGET = "fbx:screenSeekTarget";

                //bulletPos
                public const string POS_AREA = "fxb:pos_area"; //半圆平面区域随机位置
                public const string POS_SECTOR = "fxb:pos_sector"; //扇型
                /// <summary>
                /// POS_HOST uses fbx:, while the neighbouring position keys use fxb:.
                /// </summary>
                public const string POS_HOST = "fbx:pos_host"; //宿主位置
                public const string POS_LINE = "fxb:pos_line"; //线性 可动态调整
                public const string POS_RING = "fxb:pos_ring"; //旋转
                
                public const string POS_RESET_DESTINY = "fxb:pos_resetdestiny"; //积极重置目标点

                public const string POS_SEARCH_IN_SIGHT = "fxb:pos_search_in_sight"; //视野范围搜索可见目标
                
                public const string POS_DIVID_SPACE = "fxb:pos_dividspace";

                /// <summary>
                /// The text is fxb:pos_screen, without the word center from the constant name.
                /// </summary>
                public const string POS_SCREEN_CENTER = "fxb:pos_screen"; //屏幕中心
                //Act es
                public const string SCREEN_TARGET = "fx:screen_target"; //搜寻屏幕目标
                public const string REMOVE_TARGET = "fx:remove_target"; //移除某一个已选中了的目标

                public const string SCREEN_TARGET_ROTATE = "fx:screen_target_rotate"; //搜寻后转向

                public const string SEARCH_SUMMON = "fx:search_summon"; //搜寻召唤物

                public const string COUNT_SURROUND = "fx:count_surround"; //计算对面周围

                public const string ACTION_INDEX = "fx:action_index"; //动作序号
                /// <summary>
                /// IS_HOST_SELF maps to the shorter text fx:is_host.
                /// </summary>
                public const string IS_HOST_SELF = "fx:is_host";

                //hit
                public const string IS_CRITICAL_HIT = "fx:is_critical_hit";
                /// <summary>
                /// Together with IS_CRITICAL_HIT above, these are the hit-condition keys, each a
                /// separate fx: string.
                /// </summary>
                public const string CHECK_HIT_QTY = "fx:check_hit_qty";
                public const string CHECK_HIT_INDEX = "fx:check_hit_index";
                public const string IS_DOUBLE_HIT = "fx:is_double_hit";
                public const string IS_KILL_HIT = "fx:is_kill_hit"; //是否进行了致死攻击

                public const string CHECK_MONSTER_TYPE = "fx:check_monster_type";

                //buff
                public const string BUFF_AREA = "fxb:buff_area";
                //buff->hit 
                public const string HOLD_KEY_TIME = "fx:compare_hold_key_time";
                public const string ON_HIT = "fx:on_hit";
                /// <summary>
                /// The text is fx:set_target_limite, with a final e, and data must match it
                /// exactly.
                /// </summary>
                public const string SET_TARGET_LIMIT = "fx:set_target_limite";

                public const string CHECK_COMBO_TIME = "fx:check_combo_time";
                /// <summary>
                /// The text adds con_ after fx:, which the constant name does not have.
                /// </summary>
                public const string TIME_TO_PREV_FIRETIME = "fx:con_time_to_prev_firetime";
                public const string SET_FLY_TEXT = "fx:setflytext";
               public const string HIT_BUFF = "fx:hit_buff";
                public const string ADD_BUFF = "fx:add_buff";
               public const string ON_HIT_HANDLER = "fx:on_hit_handler";
                public const string TRIGGER_PROP_BUFF = "fx:trigger_prop_buff";
                /// <summary>
                /// Add and set runtime property are separate keys whose text differs only in the
                /// verb.
                /// </summary>
                public const string ADD_RUNTIME_PROPERTY = "fx:add_runtime_property";
                public const string SET_RUNTIME_PROPERTY = "fx:set_runtime_property";
                public const string SET_HIT_PHASE = "fx:set_hit_phase";
                public const string CLEAR_TARGET = "fx:clear_target";

                public const string HIT_DAMAGE = "fx:hit_damage";
                
                public const string HIT_END = "fx:hit_end";

                public const string TEMP_ANTIHIT = "fx:temp_antihit"; //临时避免攻击100% 击空 击飞效果

                public const string SET_SKILL_CEOFF = "fx:set_skill_ceoff";

                /// <summary>
                /// The text ends in targets, plural, while the constant name is singular.
                /// </summary>
                public const string HIT_ITERATOR_TARGET = "fx:hit_iterator_targets";
                public const string CHECK_HIT_TARGET = "fx:check_hit_target";
                public const string CALL_BUFF = "fx:call_buff";
                /// <summary>
                /// CALL_FIGHT_EVENT maps to fx:fight_event, without the word call.
                /// </summary>
                public const string CALL_FIGHT_EVENT = "fx:fight_event";

                public const string HIT_AWAY = "fx:hit_away";

                public const string HIT_DNF = "fx:hit_dnf"; // 突破加钱

                public const string HIT_PUNCH = "fx:hit_punch"; // 冲击击飞击破一步判断


                //buff
                public const string ADD_HIT_POWER = "fx:add_hit_power"; // 叠加攻击力

                //other
                public const string SHAKE_SCREEN = "fx:shake_screen"; //震动屏幕

                /// <summary>
                /// The constant is spelled RADUAL_BLUR, but its text is fx:radial_blur.
                /// </summary>
                public const string RADUAL_BLUR = "fx:radial_blur";

                public const string UI_EFFECT = "fx:ui_effect"; //播放后

                public const string SET_COMBO = "fx:set_combo"; //增加combo

                public const string FETCH_CONTINUE_SKILL = "fx:fetch_continue_skill";
                /// <summary>
                /// fx:hold_key is a prefix of neither fx:compare_hold_key_time nor fx:press_key, so
                /// the three input keys never overlap.
                /// </summary>
                public const string HOLD_KEY = "fx:hold_key";
                public const string PRESS_KEY = "fx:press_key";

                //collect
                public const string SERVER_COLLECT = "fx:server_collect";
                /// <summary>
                /// The collect and pick keys share the server_ stem under fx:.
                /// </summary>
                public const string SERVER_PICK = "fx:server_pick";

                public const string NPC_SET_INTERACTIVE = "fx:npc_set_interactive"; // 设置预创建技能NPC是否响应点击交互

                //mark
                public const string BULLET_CAPTURE_ROUND = "fbx:captureRound"; // 灭灯

                // buff
                public const string CAPTURE_SPEED_DOWN = "fcx:speeddown"; //灭灯Buff减速
                /// <summary>
                /// The capture buff keys use the fcx: prefix, which no other key in this class
                /// uses.
                /// </summary>
                public const string CAPTURE_LOCK_SLOT = "fcx:lockslot";   //灭灯Buff锁定技能位
                public const string CAPTURE_ADDBUF = "fcx:addbuff";       //灭灯Buff添加buff
            }
        }
    }
}
