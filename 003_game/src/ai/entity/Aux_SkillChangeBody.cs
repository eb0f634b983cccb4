/*
 * Hides the entity when entered, then, after more than three frames, forces the given attack on it
 * and detaches itself.
 */
using game.ai.entity;
using game.ai.machine.vo;
using pure.stateMachine;
using pure.ticker;
using UnityEngine;
using XLua;

namespace game.ai.entity
{
    [LuaCallCSharp]
    [CallCSharp(CallCSharp.RunIn.frame)]
    public class Aux_SkillChangeBody : IAuxInternalTick
    {
        IModelEntity _entity;

        readonly AttackVO _attack;

        long _frame;

        public Aux_SkillChangeBody(AttackVO vo) { _attack = vo; }

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = entity as IModelEntity;

            // A wrong entity type fails at attach time rather than on the first tick.
            if (_entity == null)
                throw new System.Exception($"entity {entity} is not typeof IModelEntity");
        }

        void IAuxiliary.Enter()
        {
            _frame = _entity.time.frame;

            _entity.visible = false;
        }

        void ITicker.Tick(double now)
        {
            // Entered at frame 100: frames 101 to 103 wait, and at frame 104 the difference of 4
            // fires the attack.
            if (_entity.time.frame - _frame > 3)
            {
                _entity.attackCollection.Force(_attack);
                _entity.Detach(this);
            }
        }

        void IAuxiliary.Exit() {}
    }

}
