/*
 * Applies a timed control state. Its flags are OR-ed into the entity's control mode, and it also
 * overrides animation speed: idle and walk modes are held at normal speed, and a Frozen flag stops
 * animation in every other mode.
 */
using game.ai.entity;
using game.mono.data;
using game.physic;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class AuxBuff_Control : TimeoutAuxiliary, IAuxBuff, IAnimSpeedModifier, IControlModeModifier
    {

        public AuxBuff_Control(long id, double due, BuffControlMode m) : base(due)
        {
            buffId = id;
            mode = m;
        }
        public long buffId { get; }

        public BuffControlMode mode { get; }

        void IControlModeModifier.Modify(IModelEntity self, ref BuffControlMode value, ref BuffControlMode xor)
        {
            // Flags accumulate, so several control buffs together give the union of their modes.
            value |= mode;

        }

        void IAnimSpeedModifier.Modify(IModelEntity self, ref float value)
        {
            var mode = self.mode;
            // The idle and walk modes return before the Frozen check, so a frozen entity still
            // animates at speed 1 while idling or walking.
            if(mode == ActionMode.IdleHole || mode == ActionMode.IdleWait || mode == ActionMode.Walk)
            {
                value = 1;
                return;
            }
            // Here this.mode is the buff's flags; the local mode above is the entity's action
            // mode.
            if ((this.mode & BuffControlMode.Frozen) != 0)
            {
                value = 0;
            }
        }
    }
}
