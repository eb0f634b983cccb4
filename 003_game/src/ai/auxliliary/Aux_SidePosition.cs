/*
 * Exposes a side position that follows a given transform; each read returns the transform's
 * current world position.
 */
using game.ai.entity;
using pure.stateMachine;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class Aux_SidePosition : DataAuxilary, IAuxSidePosition
    {
        Transform _transform;

        public Aux_SidePosition(Transform transform)
        {
            _transform = transform;
        }
        Vector3 IAuxSidePosition.position
        {
            get
            {
                // The position is read live, so it follows the transform as it moves.
                return _transform.position;
            }
        }

    }
}
