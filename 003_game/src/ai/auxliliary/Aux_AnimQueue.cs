/*
 * Plays a fixed list of animator parameter changes one after another on the entity. Each step sets
 * a parameter and then waits for that step's duration on the entity's clock. Enter creates the
 * coroutine, Tick advances it once per tick, and when the list ends the queue detaches itself from
 * the entity.
 */
using System.Collections;
using game.ai.entity;

using game.ai.machine.vo;
using game.manager;
using pure.scene.asset;
using pure.stateMachine;

using pure.utils.memory;

using UnityEngine;
using UnityEngine.Assertions;

namespace game.ai.auxliliary {

    public class Aux_AnimQueue : IAuxInternalTick {
        private IModelEntity _entity;
        private readonly AnimVO[] _anims;
        private IEnumerator _process;

        public Aux_AnimQueue (AnimVO[] anims) {
            _anims = anims;
        }

        public void SetEntity (IEntity entity) {
            _entity = entity as IModelEntity;
        }

        public void Enter () {
            _process = process();
        }

        public void Tick (double now) {
            if (null != _process) {
                _process.MoveNext();
            }
        }

        private IEnumerator process () {
            for (int i = 0; i < _anims.Length; i++) {
                AnimVO anim = _anims[i];
                new AnimatorSetJob().Call(_entity, anim.name, (AnimatorControllerParameterType) anim.type, anim.value);
                double due = _entity.time.time + anim.duration;
                // A step with zero duration never yields, so the next parameter is set during the
                // same tick.
                while (_entity.time.time < due) {
                    yield return null;
                }
            }
            _process = null;
            _entity.Detach<Aux_AnimQueue>(this);
        }

        public void Exit () { }
    }
}
