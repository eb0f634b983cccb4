/*
 * Tests whether a thick segment swept from one point to another crosses an enemy light shield, and
 * spends the first one found. It queries the scene AOI with a rect around the segment. finder
 * filters the results, rejecting spent, dead or hostless shields and shields whose host is not an
 * enemy of the entity, and then tests each remaining shield's shape against the segment. On a hit,
 * the first match is set to Dead and its hit count rises.
 */
using game.mono.data;
using game.physic;
using pure.physic;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.mathTools;
using game.manager;
using UnityEngine;

namespace game.ai.entity
{
    public struct ShieldHitTestJob
    {
        public readonly IModelEntity entity;
        public readonly float    radius;
        public readonly Vector3  from;
        public readonly Vector3  to;

        public ShieldHitTestJob(IModelEntity e, Vector3 a, Vector3 b, float r)
        {
            entity = e;
            from   = a;
            to     = b;
            radius = r;
        }

        public bool HitTest()
        {
            var direct = to - from;
            var dest2  = VectorMath.ToVec2(direct);

            // Segments whose 2D projection is shorter than 0.01 (squared length under 0.0001) test
            // nothing.
            if (dest2.sqrMagnitude < 0.0001f)
            {
                return false;
            }

            var aoi = SceneCenter.aoi;
            if (aoi == null)
            {
                return false;
            }

            // The query rect covers the segment's bounds, extended max(2r, 4) each way. r = 1 adds
            // 4 on every side.
            var size = System.Math.Max(radius * 2, 4);
            var wh   = new Vector2(size, size);
            var min2 = Vector2.Min(VectorMath.ToVec2(from), VectorMath.ToVec2(to));
            var max2 = Vector2.Max(VectorMath.ToVec2(from), VectorMath.ToVec2(to));
            // The origin is min minus the margin, and the size is the span plus twice the margin.
            // For example, from (0,0) to (6,2) with margin 4 gives origin (-4,-4) and size
            // (14,10).
            var inAB = new Rect(min2 - wh, (max2 - min2) + wh * 2);

            using (RecycleListVO<ILightShield> visitor = default)
            {
                var motions = visitor.list;
                var filter  = new finder
                {
                    segment = new ShapeSegment
                    {
                        forward   = direct.normalized,
                        length    = direct.magnitude,
                        position  = from,
                        thickness = radius
                    },
                    entity = entity
                };
                aoi.GetObjectInArea(in inAB, motions, filter);

                if (motions.Count > 0)
                {
                    // Only the first passing shield is consumed, even if several pass.
                    var shield = motions[0];
                    shield.mode = ActionMode.Dead;
                    shield.hit++;
                    return true;
                }

                return false;
            }
        }

        private struct finder : IAOIPredicator<ILightShield>
        {
            public ShapeSegment          segment;
            public IModelEntity entity;

            public bool Check(ILightShield shield)
            {
                // A shield already hit is skipped, the same single-hit rule the hit-proof
                // auxiliary keeps.
                if (shield.hit > 0)
                {
                    return false;
                }

                if (shield.mode == ActionMode.Dead)
                {
                    return false;
                }

                var host = shield.host;
                if (host == null)
                {
                    return false;
                }

                // The relation to the host must include the Enemy flag.
                if ((entity.GetRelationTo(host) & Relation.Enemy) == 0)
                {
                    return false;
                }

                var shape = shield.GetShape();
                return shape.Hit(segment);
            }
        }
    }
}
