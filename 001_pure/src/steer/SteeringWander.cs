/*
 * Adds random jitter, up to jitter per axis, to the caller's wander vector, rescales it to radius,
 * and offsets it ahead along the current heading; the caller keeps wander between calls.
 */
using UnityEngine;

namespace pure.steer
{
    public struct SteeringWander
    {
        public ISteerEntity entity;
        public float radius;
        public float ahead;
        public float jitter;

        public Vector3 Calc(ref Vector3 wander)
        {
            Vector3 roX = new Vector3(Random.Range(-1f, 1f) * jitter, Random.Range(-1f, 1f) * jitter, Random.Range(-1f, 1f) * jitter);
            wander += roX;

            wander = wander.normalized * radius;
            return entity.velocity.normalized * ahead + wander;
        }
    }
}
