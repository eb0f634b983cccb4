/*
 * A timed buff adds one animator parameter value to the entity's buff collection while it is
 * active and removes it by type and name on exit.
 */
using UnityEngine;
using game.ai.entity;

namespace game.ai.auxliliary {
    public class AuxBuff_SetAnimator : TimeoutAuxiliary, IAuxBuff {
        public long buffId { get; }

        public AuxBuff_SetAnimator(long id, int name, int type, float value, double due) : base(due) {
            this.buffId = id;
            this._name = name;
            // The int is cast unchecked, so it must hold a
            // UnityEngine.AnimatorControllerParameterType value.
            this._type = (AnimatorControllerParameterType) type;
            this._value = value;
        }

        protected override void OnEnter() {
            entity.buffCollection.Add(_type, _name, _value);
        }

        protected override void OnExit() {
            entity.buffCollection.Remove(_type, _name);
        }

        private readonly int _name;
        private readonly AnimatorControllerParameterType _type;
        private readonly float _value;
    }
}
