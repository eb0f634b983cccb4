using UnityEngine;

namespace pure.utils.mathTools
{
    public static class BoundsMath
    {
        /// <summary>
        /// True when inner lies wholly inside outer; touching faces count as inside.
        /// </summary>
        public static bool Contains(in Bounds outer, in Bounds inner)
        {
            Vector3 omin = outer.min, omax = outer.max, imin = inner.min, imax = inner.max;
            return imin.x >= omin.x && imin.y >= omin.y && imin.z >= omin.z
                && imax.x <= omax.x && imax.y <= omax.y && imax.z <= omax.z;
        }

        /// <summary>
        /// True when the boxes share any point, touching faces included.
        /// </summary>
        public static bool Overalp(in Bounds a, in Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y
                && amin.z <= bmax.z && bmin.z <= amax.z;
        }
    }
}
