/*
 * Returns the force from current velocity to a desired velocity toward target, at max speed
 * outside the slow radius and scaled down linearly inside it.
 */
using UnityEngine;

namespace pure.steer
{
    public struct SteeringSeek
    {
        public ISteerEntity entity;
        public float slow;
        public Vector3 Calc(Vector3 target)
        {
            Vector3 direction_normalized = (target - entity.position);
            if (slow < 0.001f) slow = 0.001f;
            float direction_magnitude = direction_normalized.magnitude;

            // Slow 2, distance 1 and maxSpeed 4 give a desired speed of 2; slow is clamped first,
            // so this never divides by zero.
            if (direction_magnitude < slow)
            {
                direction_normalized = direction_normalized.normalized * entity.maxSpeed * (direction_magnitude / slow);
            }
            else
            {
                direction_normalized = direction_normalized.normalized * entity.maxSpeed;
            }
            return direction_normalized - entity.velocity;
        }
    }
}
