/*
 * Fires one attack as an attached auxiliary. On entry it points the attack at a fixed position, or
 * at the given target, and starts an attack runner. Each tick advances the runner, and the
 * auxiliary detaches once the attack is done or the entity becomes inactive, disposing the runner
 * on exit.
 */
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine.vo;
using pure.assetdb;
using pure.stateMachine;
using pure.ticker;

namespace game.ai.auxliliary
{
    public sealed class Aux_Skill : IAuxInternalTick
    {
        private IModelEntity _entity;
        
        public int typeSkillId { get { return _vo.typeSkillId; } }

        private readonly IModelEntity _target;
        private readonly AttackVO _vo;

        private AttackRunner _runner;

        public Aux_Skill(AttackVO vo, IModelEntity target = null)
        {
            _target = target;
            _vo = vo;
        }


        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = entity as IModelEntity;
        }

        void IAuxiliary.Enter()
        {
            // The attack is forced to an assigned position. Without a target, the VO's existing
            // position is used as it is.
            _vo.type = FireLocation.AssignPosition;
            if(_target != null)
            {
                _vo.target = _target;
                _vo.position = _target.position;
            }
            _runner = new AttackRunner();
            // The runner must have its entity and VO set before Enter.
            _runner.SetEntity(_entity).SetVO(_vo).Enter();
        }

        void ITicker.Tick(double now)
        {
            if(_runner == null) { return; }
            _runner.Tick(now);
            // Detaching triggers Exit, which disposes the runner; the null check above covers
            // ticks that run after that.
            if (_runner.Done || !_entity.active)
            {
                _entity.Detach<Aux_Skill>(this);
            }

        }

        void IAuxiliary.Exit()
        {
            if (_runner != null)
            {
                _runner.Dispose();
                _runner = null;
            }
        }

        
    }
}
