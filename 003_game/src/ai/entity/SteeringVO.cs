using System;
using pure.refactor;
using UnityEngine;
using XLua;
namespace game.ai.entity
{
    /// <summary>
    /// Serializable so these limits can be authored as data. velocity holds running state next to
    /// the limits, and a copy of the struct does not share it.
    /// </summary>
    [Serializable]
    public struct SteeringVO
    {
        /// <summary>
        /// 最大量力
        /// </summary>
        public float maxForce;

        /// <summary>
        /// 最大加速度
        /// </summary>
        public float maxSpeed;

        /// <summary>
        /// 最大运动速度计算值
        /// </summary>
        public float maxVelocity;

        /// <summary>
        /// 质量
        /// </summary>
        public float mass;

        public Vector3 velocity;
    }
}
