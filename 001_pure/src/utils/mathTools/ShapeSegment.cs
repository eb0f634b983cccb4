/*
 * Plain data for one segment of a shape: a position, a direction, a length and a thickness.
 */
using UnityEngine;

namespace pure.utils.mathTools
{
    public struct ShapeSegment
    {
        public Vector3 position;
        public Vector3 forward;
        public float length;
        public float thickness;
    }
}
