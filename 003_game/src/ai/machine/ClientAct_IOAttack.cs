/*
 * Turns player fire input into queued attacks for the host entity. Each running update calls pick.
 * pick gives up when the attack collection is locked, when an attack is pending and the interval
 * has not passed, or when there is no Fire operation. Otherwise it asks the Lua bridge for an
 * attack. If the skill demands a target, it makes sure a HostFocus target exists. It then places
 * the attack according to the skill's locate mode and adds it to the collection. Once mode halts
 * after the first added attack, while Continue keeps running.
 */
using System;
using game.ai.client;
using game.ai.entity;
using game.ai.machine.vo;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.machine
{
    public enum IOAttackMode
    {
        /// <summary>
        /// Once has the value 0, so a mode field left at its default is Once.
        /// </summary>
        Continue = 1,
        Once = 0,
    }

    public sealed class ClientAct_IOAttack : CpxAction
    {
        public IOAttackMode mode;
        public float interval;

        private sealed class Context : RpxContext
        {
            /// <summary>
            /// This is the time of the last pick that passed the interval check. Resetting it to 0
            /// on start means the first pick is throttled only if now is below interval.
            /// </summary>
            internal double time;
        }

        private static IModelEntity search_target(IModelEntity self)
        {
            // A stored focus that RemoveIfBad discards is replaced by a fresh search, and the
            // result is cached in HostFocus.
            HostTargetTools.RemoveIfBad(self);
            var target = self.targets.Get(TargetType.HostFocus);
            if (target == null)
            {
                target = HostTargetTools.FindFocus(self);
                if (target != null)
                {
                    self.targets.Set(TargetType.HostFocus, target);
                }
            }

            return target;
        }
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.RUNING;
            ctx.time = 0;
        }


        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            if (ctx.status == CompStatus.RUNING)
            {
                pick(ctx, model, input.now);
            }
            return ctx.status.Get();
        }

        /// <summary>
        /// The position is chosen in this order: a pending Move operation wins and also turns the
        /// entity to face it; next, the input's own world point if it is non-zero; otherwise a
        /// point straight ahead. For example, maxRange 0.5 gives Max(0.5, 1) = 1, so the point is
        /// one unit in front.
        /// </summary>
        private static void fetch_entity_position(IModelEntity model, AttackVO vo, ref OperationVO info)
        {
            if (model.operation.TryGet(OperationCode.Move, out var hmove))
            {
                vo.position = hmove.world;
                model.LookAt(hmove.world);
                return;
            }


            // A zero vector counts as no point given, so input aimed exactly at the world origin
            // falls through to the point ahead.
            if (info.world != Vector3.zero)
            {
                vo.position = info.world;
                return;
            }
            vo.position = model.position + Vector3.forward.Rotate(model.orientation) * Math.Max(vo.maxRange, 1);
        }

        private static bool is_attack_empty(IModelEntity model)
        {
            var cos = model.attackCollection;
            // The collection counts as empty when it has no current attack and no next attack that
            // is ready.
            return cos.current == null && (cos.next == null || !cos.next.ready);
        }


        private bool check_interval(Context ctx, IModelEntity model, double now)
        {
            // Throttling applies only while an attack is pending; with an empty collection every
            // call passes and resets the time. With interval 0.5 and the last pick at 10.0, a
            // pending attack is refused at 10.3 and passes at 10.5.
            if (!is_attack_empty(model) && now - ctx.time < interval)
            {
                return false;
            }

            ctx.time = now;
            return true;
        }

        private static bool get_target(IModelEntity self, out IModelEntity en)
        {
            var t = self.targets.Get(TargetType.HostFocus);
            // An inactive focus is treated as having no target.
            if (null != t && t.active)
            {
                en = t;
                return true;
            }

            en = null;
            return false;
        }

        private void pick(Context ctx, IModelEntity model, double now)
        {
            if (model.attackCollection.locked)
            {
                return;
            }

            if (!check_interval(ctx, model, now))
            {
                return;
            }

            if (!model.operation.TryGet(OperationCode.Fire, out var locate))
            {
                return;
            }
            var next = model.attackCollection.next;
            // A queued next attack blocks a new one when it is ready, when it came from the same
            // input slot, or while a LocateEnd operation is present.
            if (next != null)
            {
                if (next.ready)
                {
                    return;
                }

                if (next.slot == locate.slot)
                {
                    return;
                }

                if (model.operation.TryGet(OperationCode.LocateEnd, out var _))
                {
                    return;
                }
            }

            if (!lua.BridgeSkillUtils.TryOptSkill(locate, out var vo))
            {
                return;
            }

            //指定类型的，可以强制要求得到目标
            if (lua.BridgeSkillUtils.MustTarget(vo.skillId) && search_target(model) == null)
            {
                lua.BridgeSkillUtils.NotifyNoTarget();
                return;
            }

            // Placement at a position is the default; only AutoLock with an active focus switches
            // the attack to Target.
            vo.type = FireLocation.AssignPosition;

            switch (vo.locateMode)
            {
                case SkillLocateMode.FaceTo:
                    vo.MarkReady();
                    fetch_entity_position(model, vo, ref locate);
                    break;
                case SkillLocateMode.AutoLock:
                    vo.MarkReady();
                    if (get_target(model, out var t))
                    {
                        vo.position = t.position;
                        vo.target = t;
                        vo.type = FireLocation.Target;
                        break;
                    }

                    fetch_entity_position(model, vo, ref locate);
                    break;
                // ManualLocate neither marks the attack ready nor sets its position here.
                case SkillLocateMode.ManualLocate:
                    break;
                default:
                    // Any locate mode not listed throws.
                    throw new ArgumentOutOfRangeException();
            }

            // The slot is recorded so that the next-attack check above can refuse a repeat from
            // the same slot.
            vo.slot = locate.slot;
            model.attackCollection.Add(vo);
            //一次性攻击
            if (mode == IOAttackMode.Once)
            {
                ctx.status = CompStatus.COMPLETE;
            }

        }
    }
}
