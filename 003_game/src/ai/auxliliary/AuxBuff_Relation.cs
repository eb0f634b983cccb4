/*
 * Adds relation flags to an entity for the buff's duration by OR-ing its stored relation into the
 * value passed through the relation-modifier chain.
 */
using game.ai.entity;
using game.mono.data;
using game.physic;
using pure.stateMachine;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class AuxBuff_Relation : TimeoutAuxiliary, IAuxBuff, IRelationModifier
    {
        public long buffId { get; }
        Relation _relation;

        public AuxBuff_Relation(long id, double due, Relation relation) : base(due)
        {
            buffId = id;
            _relation = relation;
        }

        void IRelationModifier.Modify(IModelEntity self, ref Relation value)
        {
            // OR-ing only adds flags. Several relation buffs combine into their union and cannot
            // clear any flag.
            value |= _relation;
        }
    }
}
