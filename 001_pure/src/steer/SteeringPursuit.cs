/*
 * Seeks the target's predicted position, its velocity times the distance divided by its max speed;
 * the seek's slow starts at 0 and is clamped to 0.001, so almost no braking happens on arrival.
 */
using UnityEngine;

namespace pure.steer
{
    public struct SteeringPursuit
    {
        public ISteerEntity entity;

        public Vector3 Calc(ISteerEntity target)
        {
            float lookAhead = target.maxSpeed > 0f ? (target.position - entity.position).magnitude / target.maxSpeed : 0f;

            SteeringSeek sseek = new SteeringSeek();
            sseek.entity = entity;
            return sseek.Calc(target.position + target.velocity * lookAhead);
        }
    }
}
