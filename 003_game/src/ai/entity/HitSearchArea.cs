/*
 * Tests whether an area built from sight data overlaps a shape shield. The area sits at a position
 * plus the sight offset and is turned by orient. Round builds a circle of the sight radius, Sector
 * adds orient and angle, and Line makes a segment along Vector3.forward rotated by orient, using
 * the radius as its length. Any other shape throws.
 */
using System;
using game.mono.range;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.entity
{
    public struct HitSearchArea
    {
        public Vector3  position;
        public float    orient;
        public SightData sight;
        /// <summary>
        /// type reads straight through to the sight data, so replacing sight changes it.
        /// </summary>
        public SightShape type => sight.type;

        public bool Hit(ShapeShield shield)
        {
            var type = this.type;
            switch (type)
            {
                case SightShape.Round:
                    // The offset is added as it is, not turned by orient.
                    var circle = new ShapeCircle
                    {
                        position = position + sight.offset,
                        radius   = sight.radius
                    };
                    return shield.Hit(circle);
                case SightShape.Sector:
                    var sector = new ShapeSector
                    {
                        orient   = orient,
                        position = position + sight.offset,
                        radius   = sight.radius,
                        angle    = sight.angle
                    };
                    return shield.Hit(sector);
                case SightShape.Line:
                    var seg = new ShapeSegment
                    {
                        position  = position+ sight.offset,
                        forward   = VectorMath.Rotate(Vector3.forward, orient),
                        length    = sight.radius,
                        thickness = sight.thickness,
                    };
                    return shield.Hit(seg);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
