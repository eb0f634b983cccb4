/*
 * Computes an entity's move speed from a base value. The base is scaled by the entity's buff speed
 * multiple, the wind component along the entity's facing is added, and the result is clamped to 0
 * through 10.
 */
using game.ai.entity;
using game.ai.personality.message;
using pure.physic;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class SpeedSource : ISpeedSource
    {
        public IModelEntity entity { get; set; }
        public float origin { get; set; }
        public void Reset()
        {
            entity = null;
            origin = 0;
        }

        /// <summary>
        /// entity must be set before calling; Reset clears it. For example, origin 4 with multiple
        /// 1.5 gives 6; wind of strength 2 along the facing raises it to 8, and wind of strength 2
        /// against the facing lowers it to 4.
        /// </summary>
        public float Calculate()
        {
            float speed = origin * entity.buffCollection.speedMultiple;
            calc_windzone(ref speed);
            // Clamped so that strong headwind cannot make speed negative and buffs cannot push it
            // past 10.
            speed = Mathf.Max(0, Mathf.Min(10, speed));//限制在10
            return speed;
        }

        private void calc_windzone(ref float speed)
        {
            if (WindCollection.Empty()) { return; }
            var a = VectorMath.ToVec3(WindCollection.wind);
            var b = VectorMath.Rotate(Vector3.forward, entity.orientation);
            // The unit wind direction dotted with the facing and scaled by the wind's magnitude
            // gives the wind's component along the facing, so crosswind adds nothing.
            var dot = VectorMath.Dot(a.normalized, b);
            speed += dot * a.magnitude;
        }
    }
}
