/*
 * Blocks control for the buff's duration by OR-ing its control-mode flags into the xor accumulator
 * of the control-mode calculation, not into the main value.
 */
using game.ai.entity;
using game.mono.data;

namespace game.ai.auxliliary
{
    public class AuxBuff_BlockControl : TimeoutAuxiliary, IAuxBuff, IControlModeModifier
    {
        public AuxBuff_BlockControl(long id, double due, BuffControlMode m) : base(due)
        {
            buffId = id;
            mode = m;
        }
        public long buffId { get; }

        public BuffControlMode mode { get; }

        void IControlModeModifier.Modify(IModelEntity self, ref BuffControlMode value, ref BuffControlMode xor)
        {
            // AuxBuff_Control writes into value; this buff writes only into xor, so the two buff
            // kinds feed different halves of the same calculation.
            xor |= mode;
        }
    }
}
