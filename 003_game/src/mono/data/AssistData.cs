/*
 * Serializable settings that decide where an assisting entity stands relative to the entity it
 * follows, plus the list of distance thresholds that OutRange reads.
 */
using System;
using game.ai.entity;
using pure.utils.mathTools;
using UnityEngine;

namespace game.mono.data
{

  [Serializable]
  public class AssistData
  {
    public AssistLocation location;
    public FollowDistance[] determindDistance = new[] { new FollowDistance { distance = 3, standTime = 2 }, new FollowDistance { distance = 5, standTime = 1 }, new FollowDistance { distance = 10, standTime = 1 }, };

    [Range(0.5f, 10)]
    public float maxRange = 2;

    public static readonly AssistData defaultV = new AssistData {
      location = AssistLocation.Backward,
    };

    /// <summary>
    /// Returns 1.5 times the largest determindDistance entry. With the defaults (3, 5, 10) that is
    /// 15, and an empty array gives 0.
    /// </summary>
    public float OutRange()
    {
      var max = 0f;
      foreach(var v in determindDistance)
      {
        if (v.distance >= max)
          max = v.distance;
      }
      return max * 1.5f;
		}

    /// <summary>
    /// Draws two values from me.randomSeed: an angle, and a distance between the summed radii and
    /// maxRange. The offset is mirrored into the sides named by the location flags, rotated by the
    /// target's orientation and added to its position.
    /// </summary>
    public Vector3 CalcPosition(IModelEntity me, IModelEntity followTarget)
    {
      var random = me.randomSeed;

      var deg = 360f * (float)random.NextDouble();
      var min = me.radius + followTarget.radius;
      // If the radii already reach maxRange, the distance is fixed at maxRange. For example, radii
      // 1 and 1.5 with maxRange 2 give a distance of exactly 2.
      if (min >= maxRange) min = maxRange;
      var dist = Mathf.Lerp(min, maxRange, (float)random.NextDouble());
      var center = VectorMath.Rotate(Vector3.forward, deg) * dist;
      // Flags are applied in this order, so with both Forward and Backward set, Backward wins and
      // z ends up zero or negative.
      if ((location & AssistLocation.Forward) != 0 && center.z < 0) center.z = -center.z;
      if ((location & AssistLocation.Backward) != 0 && center.z > 0) center.z = -center.z;
      if ((location & AssistLocation.Left) != 0 && center.x > 0) center.x = -center.x;
      if ((location & AssistLocation.Right) != 0 && center.x < 0) center.x = -center.x;

      var vec = VectorMath.Rotate(center, followTarget.orientation);

      return followTarget.position + vec;
    }
  }
}
