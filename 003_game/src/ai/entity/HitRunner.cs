/*
 * Runs one firefx hit on the entity it is attached to as an auxiliary. A caller chains the Set
 * methods to copy the input and output and to store fly, stun, force-fight and target settings,
 * and OnHit then attaches the runner to the target. Enter fires the before-hit proofs, runs the
 * action's children once, and then applies or bypasses the hit reaction. If a child is still
 * Running, the runner stays attached and Tick keeps advancing the tree until it finishes. Exit
 * disposes the copied input and output.
 */
using System;
using game.ai.auxliliary;
using game.ai.firefx;
using game.ai.machine;
using game.ai.machine.vo;
using game.ai.personality.message;
using game.mono.data;
using pure.behavior;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.ticker;
using pure.utils.tween;

namespace game.ai.entity
{
    public class HitRunner : IAuxInternalTick, IBTRunner
    {
        /// <summary>
        /// Copies made by SetInput; Exit disposes them, which is why it checks each one for null.
        /// </summary>
        private FireFxInput  _input;
        private FireFxOutput _output;

        /// <summary>
        /// _entity is the entity handed to SetEntity, while _attacker and _target come from
        /// SetTarget.
        /// </summary>
        private IModelEntity                _entity;
        private IModelEntity                _attacker;
        private RpxController               _rpx;
        private readonly FirefxAction _node;

        /// <summary>
        /// The fly pair feeds get_hitaway, the stun pair goes into each HitInfo built in fire_hit,
        /// and _forceFight makes Enter call EndFight.
        /// </summary>
        private bool  _hitFly;
        private float _hitPower;
        private float _stun;
        private float _flyStun;
        private bool  _forceFight;

        private IModelEntity _target;

        public HitRunner(FirefxAction src)
        {
            _node = src;
        }

        public HitRunner SetFly(bool fly, float power)
        {
            _hitFly   = fly;
            _hitPower = power;
            return this;
        }

        /// <summary>
        /// The output copy is reset for this runner, and the input copy's work data is replaced
        /// with the work data of the original input's root.
        /// </summary>
        public HitRunner SetInput(FireFxInput input, FireFxOutput output)
        {
            _input  = input.Clone();
            _output = output.Clone();
            _output.ResetForHitRunner();
            _input.workData = input.root.GetWorkData();
            return this;
        }

        public HitRunner SetStun(float stun, float flyStun)
        {
            _stun    = stun;
            _flyStun = flyStun;
            return this;
        }

        public HitRunner SetTarget(IModelEntity me, IModelEntity target)
        {
            _attacker = me;
            _target   = target;
            return this;
        }

        public HitRunner SetForceFight(bool value)
        {
            _forceFight = value;
            return this;
        }

        /// <summary>
        /// AppendTarget reads _entity, which stays null until SetEntity has given this runner an
        /// IModelEntity.
        /// </summary>
        internal void OnHit()
        {
            _target.Attach(this);
            _input.AppendTarget(_entity);
        }

        void IAuxiliary.SetEntity(IEntity entity)
        {
            // An entity that is not an IModelEntity leaves _entity null and skips the controller
            // check.
            _entity = entity as IModelEntity;
            if (_entity == null)
            {
                return;
            }
            _rpx = _entity.runtimeController;
            asset_rpx();
        }

        /// <summary>
        /// Throws when the entity has no runtime controller, because fire_hit and get_hit read its
        /// parameters.
        /// </summary>
        private void asset_rpx()
        {
            if (_rpx == null)
            {
                throw new Exception(string.Format("{0} has no runtime control, mode= {1}", _entity.name, _entity.mode));
            }
        }

        /// <summary>
        /// Lets the entity's hit-proof collection see the attacker, input and output before the
        /// tree runs; the context is passed by ref, so handlers may change it.
        /// </summary>
        private void run_hitproof()
        {
            var hitCtx = new HitContext
            {
                attacker = _attacker,
                input    = _input,
                output   = _output
            };
            _entity.hitProofCollection.OnHit(HitPhase.OnBeforeHit, ref hitCtx);
        }

        public void Enter()
        {
            // currentTarget must be set before the proofs and the tree read the input.
            _input.currentTarget = _entity;

            run_hitproof();

            var status = update_tree(_node, _input, _output);
            // A failing tree detaches the runner at once, and no hit reaction is applied.
            if (status == BehaviorStatus.Failure)
            {
                _entity.Detach(this);
                Done = true;
                return;
            }

            if (_forceFight)
            {
                _output.EndFight(_input, _entity);
            }

            // While the buff collection's skip time lies ahead of the entity clock, the reaction
            // is skipped; for example, skipHitDuetime 12.0 at time 10.5 goes to bypass_hit.
            var tick = _entity.time.time;
            if (_entity.buffCollection.skipHitDuetime > tick)
            {
                bypass_hit();
            }
            else
            {
                fire_hit();
            }


            // Success detaches after this single pass, while Running keeps the runner attached so
            // Tick continues the tree.
            if (status != BehaviorStatus.Running)
            {
                Done = true;
                _entity.Detach(this);
            }
        }

        /// <summary>
        /// A dodged hit on a living target does nothing, and so does a hit on an entity already in
        /// Dead mode.
        /// </summary>
        private void fire_hit()
        {
            var result = _output.result;
            if (!result.isTargetDead && result.isDodge)
            {
                return;
            }

            if (_entity.mode == ActionMode.Dead)
            {
                return;
            }

            // Reuses the output's HitInfo when there is one and otherwise builds one; stun and
            // stun speed are set in both cases.
            var info = _output.hitInfo ?? new HitInfo().SetAttacker(_attacker).SetSelf(_entity).SetStun(_stun, _flyStun);
            info.SetStun(_stun, _flyStun).SetStunSpeed(result.stunSpeed);
            // A kill takes precedence over a critical; a plain non-critical hit keeps whatever
            // source the info already had.
            if (result.isTargetDead)
            {
                info = get_killed(info);
            }
            else if (result.isCritical)
            {
                info = get_hit(info);
            }

            // Only an info that has a source and is accepted by the hit collection clears pending
            // attacks and raises the on-hit trigger.
            if (info.source != 0 && _entity.hitCollection.Add(info, true))
            {
                _entity.attackCollection.Clear();
                _entity.runtimeController.GetParam().SetTrigger(AIMachineParameter.TRIGGER_ON_HIT);
            }

            // The attack message and, for a surviving target, the hit colour effect happen whether
            // or not the collection accepted the info.
            new Message_Attack().Set(_attacker, _entity).Notify();
            if (!result.isTargetDead)
            {
                _entity.Attach(Aux_HitColor.Get());
            }

            // When the result says the attacker died, the attacker receives a mirror hit.
            if (result.isHostDead)
            {
                on_attacker_dead();
            }
        }

        /// <summary>
        /// Builds a dead HitInfo with the roles swapped and zero stun, then feeds it to the
        /// attacker the same way fire_hit does for the target.
        /// </summary>
        private void on_attacker_dead()
        {
            var info = new HitInfo().SetAttacker(_entity).SetSelf(_attacker).SetStun(0, 0).SetDead(true);
            if (_attacker.hitCollection.Add(info, true))
            {
                _attacker.attackCollection.Clear();
                _attacker.runtimeController.GetParam().SetTrigger(AIMachineParameter.TRIGGER_ON_HIT);
            }
        }

        /// <summary>
        /// In the skip window only death is recorded: a killed target is put into Dead mode without
        /// any hit info or trigger.
        /// </summary>
        private void bypass_hit()
        {
            var result = _output.result;
            if (!result.isTargetDead && result.isDodge)
            {
                return;
            }

            if (result.isTargetDead)
            {
                _entity.mode = ActionMode.Dead;
            }
        }

        /// <summary>
        /// A critical becomes a knock-away only if the controller's CAN_HIT flag is true and the
        /// entity's hit mode includes Hit; otherwise the info comes back unchanged.
        /// </summary>
        private HitInfo get_hit(HitInfo info)
        {
            if (!_entity.runtimeController.GetParam().GetBool(AIMachineParameter.CAN_HIT))
            {
                return info;
            }

            if ((_entity.data.hitMode & HitMode.Hit) == HitMode.None)
            {
                return info;
            }

            info = get_hitaway(info);

            return info;
        }

        /// <summary>
        /// Marks the info dead with a Hit source, then rolls nextRandom in [0, 1) against
        /// dieAwayPossibility: with 0.3, a roll of 0.25 tries a knock-away and a roll of 0.4 does
        /// not.
        /// </summary>
        private HitInfo get_killed(HitInfo info)
        {
            info.SetDead(true).SetSource(HitSource.Hit);
            var data = _entity.data;
            bool die = _entity.nextRandom <= data.dieAwayPossibility;
            if (die)
            {
                get_hitaway(info);
            }

            return info;
        }

        /// <summary>
        /// Needs the runner's fly setting, the Fly hit mode and a physic weight strictly below the
        /// hit power. Push is power over weight, so power 10 on weight 4 gives 2.5, while weight 10
        /// gives no push.
        /// </summary>
        private HitInfo get_hitaway(HitInfo info)
        {
            var data = _entity.data;
            if (!_hitFly || (data.hitMode & HitMode.Fly) == 0)
            {
                return info;
            }

            var collider = _entity.physic;
            if (collider != null && collider.weight < _hitPower)
            {
                float push = _hitPower / collider.weight;
                info.SetSource(HitSource.Hit | HitSource.Move | HitSource.Fly).SetTween(0.1f, EaseType.Linear).SetPush(push, -1);
            }

            return info;
        }


        /// <summary>
        /// Children already COMPLETE for this input are skipped, Success moves on to the next
        /// child, and the first Failure or Running is returned at once. When every child is
        /// complete or succeeds, the result is Success; any other status throws.
        /// </summary>
        private static BehaviorStatus update_tree(FirefxAction node, FireFxInput input, FireFxOutput output)
        {
            for (int i = 0, n = node.numChildren; i < n; i++)
            {
                var child = node.GetChildAt(i);
                if (child.GetStatus(input) == pure.database.tree.CompStatus.COMPLETE)
                {
                    continue;
                }

                var status = child.Update(input, output);
                switch (status)
                {
                case BehaviorStatus.Success:
                    break;
                case BehaviorStatus.Failure:
                case BehaviorStatus.Running:
                    return status;
                default:
                    throw new ArgumentOutOfRangeException();
                }
            }

            return BehaviorStatus.Success;
        }

        /// <summary>
        /// Each tick stamps the time into the input and resumes the tree; the hit reaction from
        /// Enter is not repeated.
        /// </summary>
        void ITicker.Tick(double now)
        {
            _input.now = now;
            var status = update_tree(_node, _input, _output);
            if (status != BehaviorStatus.Running)
            {
                _entity.Detach(this);
                Done = true;
            }
        }

        /// <summary>
        /// The null checks cover a runner that exits without SetInput having been called.
        /// </summary>
        public void Exit()
        {
            if (_input != null)
            {
                _input.Dispose();
            }

            if (_output != null)
            {
                _output.Dispose();
            }
        }

        void IRunner.Pause()
        {
        }

        void IRunner.Resume()
        {
        }

        public bool Done { get; private set; }
        public int  runnerId { get; private set; }
        public int  sourceId { get; private set; }
        public string sourceKey { get; private set; }
    }
}
