/*
 * Auxiliary contract that additionally exposes a read-only Vector3 position.
 */
using UnityEngine;

namespace pure.stateMachine
{
    public interface IAuxSidePosition : IAuxiliary
    {
        Vector3 position { get; }
    }
}
