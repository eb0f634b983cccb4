/*
 * Works out how an NPC relates to another entity, using the relation value stored on each.
 */
using game.ai.entity;
using pure.stateMachine;

namespace game.ai.auxliliary
{
    public class Aux_RelationNpc : IAux_Relation, IAuxiliary
    {
        IModelEntity _entity;
   
        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = entity as IModelEntity;
        }

        void IAuxiliary.Enter()
        {
     
        }

        Relation IAux_Relation.GetRalationTo(IModelEntity target)
        {
            // A null or inactive target returns default(Relation), which is neither Self, Enemy
            // nor Ally as returned below.
            if (target == null || !target.active) { return default(Relation); }
            if (target == _entity) { return Relation.Self; }
            if (target.isHost)
            {
                // Against the host, the NPC's own relation value is returned directly.
                return _entity.relation;
            }
            // Two non-host entities with different relation values are enemies; equal values make
            // them allies.
            if (_entity.relation != target.relation) { return Relation.Enemy; }
            return Relation.Ally;

        }

        void IAuxiliary.Exit()
        {
        }
    }
}
