/*
 * Locks one slot by setting its bit, so slot 3 ORs in 8.
 */
using game.ai.entity;

namespace game.ai.auxliliary {
    public class Aux_SlotLockModifer : DataAuxilary, ISlotLockModifier {
        public int slot;

        public void Modify(IModelEntity self, ref int value) {
            value = value | (1 << slot);
        }
    }
}
