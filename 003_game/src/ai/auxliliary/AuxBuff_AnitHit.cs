/*
 * Gives an entity timed protection against hits. When the buff enters, it registers its value and
 * due time in the entity's anti-hit table under the buff id, and it removes that entry when the
 * buff exits.
 */
using game.ai.entity;

namespace game.ai.auxliliary
{
    public class AuxBuff_AnitHit : TimeoutAuxiliary, IAuxBuff
    {
        public AuxBuff_AnitHit(long buffId, double due, float value) : base(due)
        {
            this.buffId = buffId;
            _value = value;
            _due = due;
        }

        protected override void OnEnter()
        {
            // The long buff id is narrowed to int for the table key, and Remove in OnExit uses the
            // same cast, so adding and removing stay paired.
            entity.antiHit.Add((int)buffId, _value, _due);
        }

        protected override void OnExit()
        {
            base.OnExit();
            entity.antiHit.Remove((int)buffId);
        }

        public long buffId { get; }

        private readonly float _value;
        private readonly double _due;
    }
}
