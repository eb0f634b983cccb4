/*
 * Serializable set of launch parameters for a hit: starting and maximum speed, duration, signed
 * gravity, angle, and a range for the hold before recovery. Equals compares the fields exactly,
 * while == allows a 0.0001 difference on each float and uses Vector2's own operator for the two
 * vectors.
 */
using pure.refactor;
using System;
using UnityEngine;

namespace game.ai.entity.handler.dnf
{
    [SerializeStruct]
    public struct PunchPower
    {
        /// <summary>
        /// 初始速度
        /// </summary>
        public float power;
        /// <summary>
        /// 最大拉伸速度
        /// </summary>
        public float maxPower;
        /// <summary>
        /// 拉伸时间
        /// </summary>
        public float duration;
        /// <summary>
        /// 重力加速度
        /// </summary>
        public float gravity;
        /// <summary>
        /// 打击角度
        /// </summary>
        public Vector2 angle;
        /// <summary>
        /// 击飞顿帧
        /// </summary>
        public Vector2 delayBack;

        /// <summary>
        /// Exact field-by-field comparison, which is the comparison GetHashCode matches.
        /// </summary>
        public bool Equals(PunchPower other)
        {
            return power.Equals(other.power) && maxPower.Equals(other.maxPower) && duration.Equals(other.duration) && gravity.Equals(other.gravity) && angle.Equals(other.angle)&&delayBack.Equals(other.delayBack);
        }

        public override bool Equals(object obj)
        {
            if (obj is PunchPower)
            {
                var power = (PunchPower)obj;
                return Equals(power);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Multiplies and xors in every field that Equals compares; unchecked lets the products
            // wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = power.GetHashCode();
                hashCode = (hashCode * 397) ^ maxPower.GetHashCode();
                hashCode = (hashCode * 397) ^ duration.GetHashCode();
                hashCode = (hashCode * 397) ^ gravity.GetHashCode();
                hashCode = (hashCode * 397) ^ angle.GetHashCode();
                hashCode = (hashCode * 397) ^ delayBack.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Two values whose floats each differ by less than 0.0001 count as equal here, even though
        /// Equals reports them as different.
        /// </summary>
        public static bool operator ==(PunchPower lhs, PunchPower rhs)
        {
            return
                Math.Abs(lhs.power - rhs.power) < 0.0001f
                && Math.Abs(lhs.maxPower - rhs.maxPower) < 0.0001f
                && Math.Abs(lhs.duration - rhs.duration) < 0.0001f
                && Math.Abs(lhs.gravity - rhs.gravity) < 0.0001f
                && lhs.angle == rhs.angle
                && lhs.delayBack == rhs.delayBack;
        }

        public static bool operator !=(PunchPower lhs, PunchPower rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            return string.Format("P{0},MP{1},D{2},G{3},A:{4},DB:{5}", power, maxPower, duration, gravity, angle,delayBack);
        }

        /// <summary>
        /// Downward gravity of 50, a ten-second duration, an angle along +x and no hold before
        /// recovery.
        /// </summary>
        public static readonly PunchPower Default = new PunchPower
        {
            gravity = -50,
            duration = 10.0f,
            maxPower = 20,
            power = 10,
            angle = Vector2.right,
            delayBack = Vector2.zero,
        };
    }
}
