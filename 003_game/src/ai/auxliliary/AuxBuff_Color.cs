/*
 * Tints an entity while the buff lasts by multiplying the colour passed through the modifier
 * chain, but only when no earlier modifier has already counted itself.
 */
using game.ai.entity;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class AuxBuff_Color : TimeoutAuxiliary, IAuxBuff, IColorModifier
    {
        public long buffId { get; }
        private Color _color;

        public AuxBuff_Color(long id, double due, Color color) : base(due)
        {
            buffId = id;
            _color = color;
        }

        void IColorModifier.Modify(IModelEntity self, ref Color value, ref int add)
        {
            // Only the first colour buff in the chain applies. For example, with two buffs the
            // first multiplies value and sets add to 1, and the second sees add != 0 and does
            // nothing.
            if (add == 0)
            {
                value *= _color;
                add++;
            }
        }
    }
}
