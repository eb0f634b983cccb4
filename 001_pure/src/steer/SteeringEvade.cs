/*
 * Flees the target's predicted position, which is its velocity times the distance divided by its
 * max speed: distance 10 at maxSpeed 5 looks 2 ahead, and maxSpeed 0 uses the current position.
 */
using UnityEngine;

namespace pure.steer
{
    public struct SteeringEvade
    {
        public ISteerEntity entity;
        public Vector3 Calc(ISteerEntity target)
        {
            float lookAhead = target.maxSpeed > 0f ? (target.position - entity.position).magnitude / target.maxSpeed : 0f;

            SteeringFlee sflee = new SteeringFlee();
            sflee.entity = entity;
            return sflee.Calc(target.position + target.velocity * lookAhead);
        }
    }
}
