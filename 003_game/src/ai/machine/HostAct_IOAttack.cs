/*
 * Turns the host's Fire operation into AttackVO entries queued on the attack collection.
 * HostAct_IOAttack polls on each update while running, gated by the collection lock, an interval
 * and any pending next attack. It builds the attack through BridgeSkillUtils, aims it by locate
 * mode, queues it and calls EnterAttack, completing after one attack in Once mode.
 * HostAct_IOOrient and HostAct_LookAtAttackVO are one-shot facing actions, toward the Move point
 * and toward the next queued attack.
 */
using pure.behavior;
using pure.stateMachine;
using pure.stateMachine.machine;
using System;
using game.ai.entity;
using game.ai.machine.vo;
using game.lua;
using game.manager;
using pure.database.tree;
using pure.utils.input;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.machine
{
    public sealed class HostAct_IOAttack : CpxAction
    {
        #region Inner class(es)

        private class Context : RpxContext
        {
            /** attack interval record*/
            public double time;
        }

        #endregion

        #region Interface(s)

        
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.status = CompStatus.RUNING;
            // Zero lets the first interval check pass once now is at least interval.
            ctx.time = 0;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context ctx = GetContext<Context>(input);
            IModelEntity model = input.GetEntity<IModelEntity>();
            if(ctx.status == CompStatus.RUNING) pick(ctx, model, input.now);
            return ctx.status.Get();
        }

        
        #endregion

        #region Methodes

        private static void fetch_entity_position(IModelEntity model, AttackVO vo, ref OperationVO info)
        {
            // Aim priority: the current Move point (also turning the model toward it), then the
            // Fire operation's own point if nonzero, then a point straight ahead.
            if (model.operation.TryGet(OperationCode.Move, out OperationVO io))
            {
                vo.position = io.world;
                model.LookAt(io.world);
            }
            else if (info.world != Vector3.zero)
            {
                vo.position = info.world;
            }
            else
            {
                // The ahead distance is maxRange but at least 1. Example: maxRange 0.5 puts the
                // point 1 unit in front, and maxRange 6 puts it 6 units in front.
                vo.position = model.position +
                              VectorMath.Rotate(Vector3.forward, model.orientation) * Math.Max(vo.maxRange, 1);
            }
        }
        
        private static bool is_attack_empty(IModelEntity model)
        {
            AttackVOCollection ac = model.attackCollection;
            // Empty means no attack in progress and no queued attack ready to fire.
            return ac.current == null && (ac.next == null || !ac.next.ready);
        }
        
        private bool check_interval(Context ctx, IModelEntity model, double now)
        {
            // The interval applies only while an attack is busy or ready. Example: interval 0.5,
            // time 10 and now 10.3 with a current attack return false; at 10.6 the check passes
            // and time becomes 10.6. A pass stores now even when pick then returns early.
            if (!is_attack_empty(model) && now - ctx.time < interval) return false;
            ctx.time = now;
            return true;
        }

        private static bool get_target(IModelEntity self, out IModelEntity en)
        {
            IModelEntity target = self.targets.Get(TargetType.HostFocus);
            if (target != null && target.active)
            {
                en = target;
                return true;
            }

            en = null;
            return false;
        }

        private void pick(Context ctx, IModelEntity model, double now)
        {
            if (model.attackCollection.locked) return;
            if (!check_interval(ctx, model, now)) return;
            if(!model.operation.TryGet(OperationCode.Fire, out OperationVO info)) return;
            AttackVO next = model.attackCollection.next;
            if (next != null)
            {
                // A queued next attack blocks a new one when it is ready, when it uses the same
                // slot, or while a LocateEnd operation is present.
                if (next.ready) return;
                if (next.slot == info.slot) return;
                if (model.operation.TryGet(OperationCode.LocateEnd, out _)) return;
            }
            
            if (!BridgeSkillUtils.TryOptAttackVO(info, out AttackVO vo)) return;

            vo.type = FireLocation.AssignPosition;
            switch (vo.locateMode)
            {
                case SkillLocateMode.FaceTo:
                    vo.MarkReady();
                    fetch_entity_position(model, vo, ref info);
                    break;
                case SkillLocateMode.AutoLock:
                    vo.MarkReady();
                    if (get_target(model, out IModelEntity en))
                    {
                        vo.position = en.position;
                        vo.target = en;
                        vo.type = FireLocation.Target;
                        break;
                    }
                    fetch_entity_position(model, vo, ref info);
                    break;
                // Manual locate leaves the attack unready, with AssignPosition and no position set
                // here.
                case SkillLocateMode.ManualLocate:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            vo.slot = info.slot;
            model.attackCollection.Add(vo);
            model.data.EnterAttack();
            // Once mode completes after the first queued attack, so OnUpdate stops calling pick;
            // other modes keep polling on each update.
            if (mode == IOAttackMode.Once) ctx.status = CompStatus.COMPLETE;
        }
        
        #endregion

        public IOAttackMode mode;
        /// <summary>
        /// Minimum gap in input.now between queued attacks while the queue is busy.
        /// </summary>
        public float interval;
    }
    
    

    public class HostAct_IOOrient : CpxAction
    {
        #region Interface(s)

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity model = input.GetEntity<IModelEntity>();
            RpxZero ctx = GetContext<RpxZero>(input);
            if (model.operation.TryGet(OperationCode.Move,out OperationVO io))
            {
                model.LookAt(io.world);
            }
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }

        #endregion
    }
    
    public class HostAct_LookAtAttackVO : CpxAction
    {
        #region Interface(s)

        
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
            IModelEntity model = input.GetEntity<IModelEntity>();
            AttackVO attackVO = model.attackCollection.next;
            // A zero position is treated as unset, so the facing is left unchanged.
            if (attackVO == null || attackVO.position == Vector3.zero) return;
            model.LookAt(attackVO.position);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }

        #endregion
    }
}
