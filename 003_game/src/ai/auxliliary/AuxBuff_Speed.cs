/*
 * Speed modifiers multiply the incoming value by a coefficient; for example, 0.5 turns 6 into 3.
 * SpeedMuliplier is a data auxiliary whose public coefficient defaults to 1, which leaves the
 * speed unchanged. AuxBuff_Speed is a timed buff with a fixed multiplier.
 */
using game.mono.data;
using game.ai.entity;

namespace game.ai.auxliliary {
    public class SpeedMuliplier : DataAuxilary, ISpeedModifier {
        public float ceoff = 1.0f;

        void ISpeedModifier.Modify(IModelEntity self, ref float value) {
            value = value * ceoff;
        }
    }

    public class AuxBuff_Speed : TimeoutAuxiliary, ISpeedModifier, IAuxBuff {
        public long buffId { get; }

        public BuffControlMode type {
            get { return BuffControlMode.Speed; }
        }

        public AuxBuff_Speed(long bid, double due, float muliplier) : base(due) {
            buffId = bid;
            _ceoff = muliplier;
        }

        void ISpeedModifier.Modify(IModelEntity self, ref float value) {
            value = value * _ceoff;
        }

        private readonly float _ceoff;
    }
}
