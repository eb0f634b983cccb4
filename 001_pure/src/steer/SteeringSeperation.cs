/*
 * Sums a push away from each neighbour, weighted by the inverse of its distance, and skips the
 * entity itself by reference.
 */
using System.Collections.Generic;
using UnityEngine;

namespace pure.steer
{
    public struct SteeringSeperation
    {
        public ISteerEntity entity; // 期望分离的对象field

        public Vector3 Calc<T>(IEnumerable<T> neignors) where T : ISteerEntity // neignors 检查范围内的分离对象数组
        {
            Vector3 steeringForce = default;
            foreach (var other in neignors) // 遍历分离对象数组
            {
                if ((object)other == (object)entity) continue; // 无需检测自身

                var toAgent = entity.position - other.position;
                var distance = toAgent.magnitude;
                // The clamp avoids a division by zero; a neighbour 2 units away adds a vector of
                // length 0.5.
                if (distance < 0.001f) distance = 0.001f;
                steeringForce += toAgent.normalized / distance;
            }
            return steeringForce;
        }
    }

}
