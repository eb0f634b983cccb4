/*
 * Reveals fog of war around a moving entity. The entity's FowFieldData, sized by the detect
 * radius, is passed to FowEffect_Dll.Explore whenever the entity enters a different fog-map cell,
 * and it is released on Exit. A radius of zero or less turns exploring off completely.
 */
using game.mono.fow;
using game.physic;

using pure.stateMachine;
using pure.ticker;

using UnityEngine;

namespace game.ai.auxliliary {

    public class Aux_FogExplorer : IAuxInternalTick {
        private IMovable _entity;
        private Vector3 _prev;
        private FowFieldData _data;
        private readonly float _detectRadius;
        private bool _inited;
        private FowMapPos _fowMapPos;

        public Aux_FogExplorer (float radius) {
            _detectRadius = radius;
        }

        void IAuxiliary.SetEntity (IEntity entity) {
            _entity = (IMovable) entity;
            _data = new FowFieldData(_entity.position, _detectRadius);
        }

        void IAuxiliary.Enter () { }

        void ITicker.Tick (double now) {
            if (_detectRadius <= 0) {
                return;
            }
            Vector3 pos = _entity.position;
            // There are two filters. An unchanged world position skips the map conversion, and
            // staying in the same fog cell skips the explore call. _inited forces the first call
            // even when the first cell matches the field's initial value.
            if (pos != _prev) {
                _prev = pos;
                FowMapPos fowpos = FowEffect_Dll.WorldPositionToFOW(pos);
                if (fowpos.x != _fowMapPos.x || _fowMapPos.y != fowpos.y || !_inited) {
                    _fowMapPos = fowpos;
                    _inited = true;
                    _data.position = pos;
                    _data.radius = _detectRadius;
                    FowEffect_Dll.Explore(_data);
                }
            }
        }

        void IAuxiliary.Exit () {
            if (null != _data) {
                FowEffect_Dll.ReleaseFOWFieldData(_data);
            }
            _data = null;
        }
    }
}
