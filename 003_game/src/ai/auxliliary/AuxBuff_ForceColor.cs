/*
 * Overrides the entity's colour outright for the buff's duration and marks that an override is
 * active. Unlike the multiplicative colour buff, it replaces the value on every call.
 */
using game.ai.entity;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class AuxBuff_ForceColor : TimeoutAuxiliary, IAuxBuff, IForceColorModifier
    {
        public long buffId { get; }
        private Color _color;

        public AuxBuff_ForceColor(long id, double due, Color color) : base(due)
        {
            buffId = id;
            _color = color;
        }
        void IForceColorModifier.Modify(IModelEntity self, ref Color value, ref bool add)
        {
            // Because each call overwrites value, the last force-colour modifier in the chain
            // decides the colour.
            value = _color;
            add = true;
        }
    }
}
