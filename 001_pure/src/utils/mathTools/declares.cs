/*
 * Plain shape structs: a circle, a sector with orientation, angle and radius, and a 2D line given
 * by a point and a direction.
 */
using JetBrains.Annotations;
using pure.utils.json;
using UnityEngine;

namespace pure.utils.mathTools {
    
    public struct ShapeCircle {
        public Vector3 position;
        public float radius;
    }

    public struct ShapeSector {
        public Vector3 position;
        public float orient;
        public float angle;
        public float radius;
    }

    public struct Line {
        public Vector2 point;
        public Vector2 direction;
    }
    
    
}
