/*
 * Read-only position, velocity and maximum speed for a steered entity.
 */
using UnityEngine;

namespace pure.steer {
    public interface ISteerEntity {
        Vector3 position { get; }
        Vector3 velocity { get; }
        
        float maxSpeed { get; }
    }
}
