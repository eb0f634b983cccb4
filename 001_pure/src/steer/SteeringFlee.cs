/*
 * Returns the force that turns current velocity into max-speed motion straight away from target;
 * at the target itself it only cancels velocity.
 */
using UnityEngine;

namespace pure.steer
{
    public struct SteeringFlee
    {
        public ISteerEntity entity;

        public Vector3 Calc(Vector3 target)
        {
            return ((entity.position - target).normalized * entity.maxSpeed - entity.velocity);
        }
    }
}
