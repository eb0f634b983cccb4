/*
 * Animates a short textured band that runs around the edges of the drawing rectangle. Update marks
 * the vertices dirty every frame. OnPopulateMesh then turns speed times Time.time into a distance
 * along the perimeter, rebuilds the corner loop in forward or reversed order, and finds the edge
 * and point at that distance. From there, fill_fwd lays a strip of vertex pairs forward for length
 * units, bending it at each corner it passes.
 */
using pure.utils.debug;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace pure.ui
{
    public abstract class UIGhostTail_Dll : ImageCore
    {
        private static int[] forwards = new[] {0, 1, 2, 3};
        private static int[] backward = new[] {3, 2, 1, 0};

        public float speed = 100f;
        public float length = 40f;
        public float thickness = 20f;
        private float _perimeter;

        private Vector2[] _corners = new Vector2[4];

        /// <summary>
        /// Wraps any index into 0..3 and returns a corner made from the drawing dimensions' x or z
        /// paired with y or w, so consecutive indices walk the rectangle's outline.
        /// </summary>
        Vector2 calc_corner(int idx)
        {
            while (idx < 0)
                idx += _corners.Length;
            if (idx >= _corners.Length)
                idx %= _corners.Length;
            var dimension = GetDrawingDimensions(false);
            switch (idx)
            {
                case 0:
                    return new Vector2(dimension.x, dimension.y);
                case 1:
                    return new Vector2(dimension.x, dimension.w);
                case 2:
                    return new Vector2(dimension.z, dimension.w);
                case 3:
                    return new Vector2(dimension.z, dimension.y);

                default: return Vector2.zero;
            }
        }

        void update_waypoints(int[] direction)
        {
            // Resizes the cache only when the order table's length differs, then sums every edge,
            // including the closing one from the last corner back to the first.
            if (_corners == null || _corners.Length != direction.Length)
                _corners = new Vector2[direction.Length];
            for (var i = 0; i < direction.Length; i++)
                _corners[i] = calc_corner(direction[i]);

            _perimeter = 0f;
            for (var i = 0; i < _corners.Length; i++)
            {
                var j = (i + 1) % _corners.Length;
                _perimeter += Vector2.Distance(_corners[i], _corners[j]);
            }
        }

        Vector2 get_corner(int idx)
        {
            while (idx < 0)
                idx += _corners.Length;
            if (idx >= _corners.Length)
                idx %= _corners.Length;
            return _corners[idx];
        }

        private void sample(float pass, out int idx, out Vector2 p)
        {
            // Wraps the distance into one lap, then walks the edges subtracting their lengths. For
            // a 100 by 50 rectangle in forward order the edges are 50, 100, 50 and 100, a
            // perimeter of 300. A distance of 320 wraps to 20 and lands on edge 0 at 40 percent.
            pass = Mathf.Repeat(pass, _perimeter);
            idx = 0;
            p = Vector2.zero;
            for (var i = 0; i < _corners.Length; i++)
            {
                var j = (i + 1) % _corners.Length;
                var d = Vector2.Distance(_corners[i], _corners[j]);
                if (pass <= d)
                {
                    idx = i;
                    p = Vector2.Lerp(_corners[i], _corners[j], pass / d);
                    return;
                }

                pass -= d;
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (!activeSprite)
                return;

            var pass = speed * Time.time;

            // A negative speed gives a negative distance; the distance is made positive and the
            // corners reversed, so the tail runs the other way.
            if (pass < 0)
            {
                pass *= -1;
                update_waypoints(backward);
            }
            else
            {
                update_waypoints(forwards);
            }

            sample(pass, out var idx, out var start);
            fill_fwd(vh, idx, start);
        }

        Vector2 get_uv(float t, float y)
        {
            var outer = DataUtility.GetOuterUV(activeSprite);
            return new Vector2() {x = outer.x + (outer.z - outer.x) * t, y = outer.y + (outer.w - outer.y) * y};
        }

        void fill_fwd(VertexHelper vh, int idx, Vector2 start)
        {
            var steps = 0;
            const float HALF = 1 / 2f;
            // Vertices come in pairs offset by half the thickness on each side of the path; pair k
            // occupies indices 2k and 2k+1.
            var half = thickness * HALF;
            var next = get_corner(idx) - start;
            var normal = VectorMath.GetPerp(next.normalized);
            var p1 = start + normal * half;
            var p2 = start - normal * half;
            vh.AddVert(p1, color, get_uv(0, 0));
            vh.AddVert(p2, color, get_uv(0, 1));

            var from = start;
            var remain = length;
            var passed = 0f;

            while (true)
            {
                // Caps the walk at 100 steps, so a zero-length edge, which never reduces remain,
                // cannot loop forever.
                if (++steps > 100) break;
                var to = get_corner(idx + 1);
                var d = Vector2.Distance(from, to);

                // The tail ends on this edge: a final pair is placed remain units along it and
                // joined to the previous pair with two triangles.
                if (d > remain)
                {
                    var tailEnd = from + (to - from).normalized * remain;
                    next = to - from;
                    normal = VectorMath.GetPerp(next.normalized);
                    p1 = tailEnd + normal * half;
                    p2 = tailEnd - normal * half;

                    var v = vh.currentVertCount / 2 - 1;
                    vh.AddVert(p1, color, get_uv(1, 1));
                    vh.AddVert(p2, color, get_uv(1, 0));

                    var p0 = v * 2 + 0;
                    var n0 = v * 2 + 1;
                    var n1 = v * 2 + 2;
                    var p1_ = v * 2 + 3;
                    vh.AddTriangle(p0, n0, n1);
                    vh.AddTriangle(n1, p1_, p0);
                    break;
                }

                else
                {
                    var next0 = get_corner(idx + 2);
                    var outgoing = (next0 - to).normalized;
                    var incoming = (to - from).normalized;
                    // At a corner the offset follows the sum of the incoming and outgoing
                    // directions and is scaled by about the square root of 2, so the band keeps
                    // its width around a right-angle turn.
                    normal = VectorMath.GetPerp(outgoing + incoming);
                    p1 = to + normal.normalized * -1.414f * half;
                    p2 = to - normal.normalized * -1.414f * half;

                    var v = vh.currentVertCount / 2 - 1;
                    // The U coordinate is the fraction of the tail length covered so far, so the
                    // texture stretches once across the whole tail.
                    var alpha = (passed + d) / length;
                    vh.AddVert(p1, color, get_uv(alpha, 0));
                    vh.AddVert(p2, color, get_uv(alpha, 1));

                    var p0 = v * 2 + 0;
                    var n0 = v * 2 + 1;
                    var n0_ = v * 2 + 3;
                    var n1_ = v * 2 + 2;
                    vh.AddTriangle(p0, n0, n0_);
                    vh.AddTriangle(n0_, n1_, p0);

                    from = to;
                    remain = remain - d;
                    passed = passed + d;
                    idx++;
                }
            }
        }

        protected void Update()
        {
            // Time drives the animation, so the mesh is rebuilt every frame.
            SetVerticesDirty();
        }
    }
}
