// ************************************************
// filename:    FirefxTree.cs
// create_time: 2022-08-03 20:39:50
// describe:
//
// ************************************************

using System;
using pure.behavior;
using UnityEngine;
using game.ai.entity.handler.dnf;
using game.ai.entity;
using game.lua;
using System.Collections.Generic;
using game.ai.machine;
using game.ai.machine.vo;
using game.mono.data;
using game.physic;
using pure.database.tree;
using pure.physic;
using pure.stateMachine;
using pure.utils.tween;
using pure.utils.mathTools;
using pure.utils.memory;
using pure.utils.timeScale;

namespace game.ai.firefx
{
    /// <summary>
    /// Empty base classes for fire-fx action and condition nodes.
    /// </summary>
    public abstract class FirefxAction : BehaviorTree<FireFxInput, FireFxOutput>
    {
    }

    public abstract class FirefxCondition : BehaviorTree<FireFxInput, FireFxOutput>
    {
    }

    /// <summary>
    /// Tree root that also remembers its source file. Bullet reads the root's treeSourceId and
    /// treeSourceKey.
    /// </summary>
    public sealed class FireFxRoot : BehaviorTree_Root<FireFxInput, FireFxOutput>
    {
        public string sourceFile { get; set; }
    }

    /// <summary>
    /// Applies the buff once, in OnStart, and marks the context Finish; OnUpdate always reports
    /// Accomplished.
    /// </summary>
    public class FireFxHit_AddBuff : FirefxAction
    {
        public int buff;
        /// <summary>
        /// Relation flags. The Self bit buffs the host. A current target is buffed when these bits
        /// overlap the host's relation to it, and both can apply in one start.
        /// </summary>
        public Relation target;
        /// <summary>
        /// The -1 defaults are passed unchanged into FxBuffVO.
        /// </summary>
        public float duration = -1;
        public int maxOverlay = -1;

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            IModelEntity host = input.host;
            if ((target & Relation.Self) != 0)
            {
                BridgeSkillUtils.AddBuff(new FxBuffVO
                                         {
                                             hostId = host.id,
                                             targetId = host.id,
                                             buffId = buff,
                                             duration = duration,
                                             maxOverlay = maxOverlay
                                         });
            }

            IModelEntity current = input.currentTarget;
            if (current != null && ((this.target & host.GetRelationTo(current)) != 0))
            {
                BridgeSkillUtils.AddBuff(new FxBuffVO
                                         {
                                             hostId = host.id,
                                             targetId = current.id,
                                             buffId = buff,
                                             duration = duration,
                                             maxOverlay = maxOverlay
                                         });
            }

            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }

    /// <summary>
    /// Fills output.damageCalc with this node's modes and the input's hit counts. It then runs the
    /// target's OnDamage hit-proof phase and adds a temporary buff to the host, all in OnStart.
    /// </summary>
    public sealed class FireFxHit_Damage : FirefxAction
    {
        public int moveIndex;
        public int buff;
        public int scope;
        public int ceoffMode;
        public int elementMode;
        public int rangeMode;
        public int weaponMode;

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            IModelEntity host = input.host;
            // currentTarget is dereferenced without a check, so it must not be null here.
            IModelEntity target = input.currentTarget;
            DamageCalc dc = output.damageCalc;
            dc.moveIndex = moveIndex;
            dc.scope = scope;
            dc.ceoffMode = ceoffMode;
            dc.elementMode = elementMode;
            dc.rangeMode = rangeMode;
            dc.weaponMode = weaponMode;
            dc.hitQty = input.hitCount;
            dc.totalHitQty = input.totalHitCount;
            dc.fxIndex = input.fxIndex;
            // attackAngle is the angle between the host-to-target direction and the target's
            // forward, which is Vector3.forward rotated by the target's orientation. Vector3.Angle
            // keeps it in 0 to 180: 0 when the two point the same way, 180 when opposite.
            Vector3 relDistance = target.position - host.position;
            Vector3 attackDirction = relDistance.normalized;
            Vector3 targetDirction = VectorMath.Rotate(Vector3.forward, target.orientation);
            dc.attackAngle = Vector3.Angle(attackDirction, targetDirction);
            output.damageCalc = dc;
            HitContext hc = new HitContext
                            {
                                output = output,
                                attacker = input.host
                            };
            target.hitProofCollection.OnHit(HitPhase.OnDamage, ref hc);
            BridgeSkillUtils.AddTempBuff(host.id, buff);
            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }

    public sealed class FireFxHit_HitPunch : FirefxAction
    {
        public BuffPropertySource powerSource;
        public PunchPower ground;
        public PunchPower air;
        public float moveDurationH = 0.5f;
        public bool fly;

        public int collideBuffId;
        public int maxAngles;

        public float ignoreAnimInterval;

        /// <summary>
        /// Leftover punch power p - w. It returns -1 when the weight exceeds the power, when the
        /// target is missing, inactive, dead, executing or inactivated, or has no data. It also
        /// returns -1 when the target cannot be hit into the air (fly) or cannot be pushed, or when
        /// the leftover is below 0.001. Example: p 10 and w 4 give 6, while p 4 and w 4 give -1.
        /// </summary>
        private float get_powerlength(IModelEntity target, float p, float w)
        {
            if (w > p)
            {
                return -1;
            }

            if (target == null)
            {
                return -1;
            }

            if (!target.active)
            {
                return -1;
            }

            if (target.mode == ActionMode.Dead ||
                target.mode == ActionMode.Execute ||
                target.mode == ActionMode.InActivate)
            {
                return -1;
            }

            IAux_Data data = target.data;
            if (data == null)
            {
                return -1;
            }

            if (fly)
            {
                if (!data.canHitFly)
                {
                    return -1;
                }
            }
            else if (!data.canPush)
            {
                return -1;
            }

            float ret = p - w;
            if (ret < 0.001f)
            {
                return -1;
            }

            return ret;
        }

        /// <summary>
        /// Sums the profile's power when the Self bit is set, buff property HitPower when the Buff
        /// bit is set, and always output.hitPowerAdded.
        /// </summary>
        private float get_power(FireFxInput input, FireFxOutput output, PunchPower power)
        {
            float ret = 0;
            if ((powerSource & BuffPropertySource.Self) != 0)
            {
                ret += power.power;
            }

            if ((powerSource & BuffPropertySource.Buff) != 0)
            {
                ret += input.fxSource.getBuffProperty((int)BuffProperty.HitPower);
            }

            ret += output.hitPowerAdded;
            return ret;
        }

        /// <summary>
        /// Physic weight plus anti-hit. A nonzero buff property CutWeight is subtracted, a nonzero
        /// property CutWeightTo replaces the total, and the result never drops below 1. The
        /// properties are truncated to int first. Example: weight 3, anti-hit 2 and CutWeight of
        /// 4.6 give 3 + 2 - 4 = 1.
        /// </summary>
        private static float get_weight(IModelEntity target, FireFxInput input)
        {
            float ret = target.physic.weight + target.antiHit.Get();
            IAttackSource s = input.fxSource;
            int v = (int)s.getBuffProperty((int)BuffProperty.CutWeight);
            if (v != 0)
            {
                ret -= v;
            }

            v = (int)s.getBuffProperty((int)BuffProperty.CutWeightTo);
            if (v != 0)
            {
                ret = v;
            }

            if (ret < 1)
            {
                ret = 1;
            }

            return ret;
        }

        /// <summary>
        /// The fight is ended and the status set to Finish before any check. A rejected punch
        /// therefore still completes on the next OnUpdate.
        /// </summary>
        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            DefaultContext context = GetContext<DefaultContext>(input);
            IModelEntity t = input.currentTarget;
            output.EndFight(input, t);
            context.status = CompStatus.COMPLETE;
            // The length check always uses the ground profile, even for an airborne target.
            float p = get_power(input, output, ground);
            float w = t != null ? get_weight(t, input) : 0;
            float l = get_powerlength(t, p, w);
            if (l < 0)
            {
                return;
            }

            // The leftover power is capped at ground.maxPower.
            l = Math.Min(l, ground.maxPower);
            // Builds on a hitInfo that an earlier node already set, or starts a new one.
            HitInfo info = output.hitInfo ?? new HitInfo();
            output.hitInfo = info
                            .SetInfoType(HitInfoType.Punch)
                            .SetAttacker(input.host)
                            .SetSelf(t)
                            .SetStun(1, 1)
                            .SetPush(0, collideBuffId);
            HitSource source = HitSource.Hit | HitSource.Move;
            if (fly)
            {
                source |= HitSource.Fly;
            }

            // An airborne target uses the air profile with its own power capped at maxPower,
            // ignoring weight. A grounded target uses l. Direction: angle.x goes forward (z) and
            // angle.y goes up, normalized and then scaled. Example: angle (1, 1) with l 6 gives
            // about (0, 4.24, 4.24) before rotating by the host's orientation.
            PunchPower power = t.hitCollection.onAir ? air : ground;
            info.power = power;
            Vector3 punchPower = new Vector3(0, power.angle.y, power.angle.x).normalized;
            if (t.hitCollection.onAir)
            {
                punchPower *= Math.Min(power.power, power.maxPower);
            }
            else
            {
                punchPower *= l;
            }

            punchPower = VectorMath.Rotate(punchPower, input.host.orientation);
            info.velocity = punchPower;
            info.ignoreAnimInterval = ignoreAnimInterval;
            info.SetSource(source);
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return GetContext<DefaultContext>(input).status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }

    public sealed class FireFxHit_HitPush : FirefxAction
    {
        public float duration;
        public TimeScaleType durationScaleType;
        public EaseType ease;
        public Vector2 range;

        public BuffPropertySource powerSource;
        public int power;

        public int collideBuffId;
        public float stun;

        public BuffPropertySource distanceSource;

        /// <summary>
        /// Rejects a missing target, missing data, or a target that cannot be pushed. It also
        /// rejects anti-hit strictly above the power (equal passes), and targets that are inactive,
        /// dead, executing or inactivated.
        /// </summary>
        private static bool hitable(IModelEntity en, float p)
        {
            if (en == null)
            {
                return false;
            }

            IAux_Data data = en.data;
            if (data == null)
            {
                return false;
            }

            if (!data.canPush || en.antiHit.Get() > p)
            {
                return false;
            }

            if (!en.active)
            {
                return false;
            }

            if (en.mode == ActionMode.Dead ||
                en.mode == ActionMode.Execute ||
                en.mode == ActionMode.InActivate)
            {
                return false;
            }

            return true;
        }

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            // Finish is set first, so the node completes on its next update whether or not the
            // push is applied.
            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
            float p = 0;
            if ((powerSource & BuffPropertySource.Self) != 0)
            {
                p += power;
            }

            if ((powerSource & BuffPropertySource.Buff) != 0)
            {
                p += input.fxSource.getBuffProperty((int)BuffProperty.HitPower);
            }

            p += output.hitPowerAdded;

            IModelEntity t = input.currentTarget;
            if (!hitable(t, p))
            {
                return;
            }

            // Mathf.Lerp clamps the random factor to [0, 1]. Example: range (2, 4) and random 0.25
            // give 2.5; with the Buff bit and property PushDistanceMul at 0.2 this becomes 3.0.
            float distance = Mathf.Lerp(range.x, range.y, input.host.nextRandom);
            if ((distanceSource & BuffPropertySource.Buff) != 0)
            {
                distance *= (1 + input.fxSource.getBuffProperty((int)BuffProperty.PushDistanceMul));
            }

            // Chains onto any existing hitInfo and uses the same stun for both arguments. The
            // distance is also stored in damageCalc.pushDistance.
            HitInfo info = output.hitInfo ?? new HitInfo();
            output.hitInfo = info
                            .SetAttacker(input.host)
                            .SetSelf(t)
                            .SetTween(duration, ease)
                            .SetSource(HitSource.Hit | HitSource.Move)
                            .SetStun(stun, stun)
                            .SetPush(distance, collideBuffId);

            DamageCalc dc = output.damageCalc;
            dc.pushDistance = distance;
            output.damageCalc = dc;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return GetContext<DefaultContext>(input).status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }

    public sealed class FireFxHit_IterTargets : FirefxAction
    {
        public enum Mode
        {
            Once,
            Keep
        }

        public bool hitFly;
        public float hitPower;
        public float stun;
        public float flyStun;
        public FireFxHit_IterTargets.Mode mode;

        /// <summary>
        /// Running marks the node active, so OnUpdate processes targets.
        /// </summary>
        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        /// <summary>
        /// While Running, hitCount is set to the full count of newTargets, including null and
        /// inactive entries. Because Bullet clears newTargets every frame, Keep mode hits only the
        /// targets added this frame.
        /// </summary>
        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            DefaultContext context = GetContext<DefaultContext>(input);
            if (context.status == CompStatus.RUNING)
            {
                using RecycleListVO<HitRunner> _r = new RecycleListVO<HitRunner>();
                List<HitRunner> l = _r.list;
                List<IModelEntity> targets = input.newTargets;
                input.hitCount = targets.Count;
                for (int i = 0; i < targets.Count; i++)
                {
                    IModelEntity o = targets[i];
                    if (o != null && o.active)
                    {
                        input.hitIndex = i;
                        // One runner is built per live target, and all are built before any OnHit
                        // runs.
                        l.Add(new HitRunner(this).SetFly(hitFly, hitPower).SetStun(stun, flyStun).SetTarget(input.host, o).SetInput(input, output).SetForceFight(true));
                    }
                }

                for (int i = 0; i < l.Count; i++)
                {
                    l[i].OnHit();
                }

                // Once finishes after a single pass. Keep stays Runing and repeats every update.
                if (mode == Mode.Once)
                {
                    context.status = CompStatus.COMPLETE;
                }
            }

            return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
