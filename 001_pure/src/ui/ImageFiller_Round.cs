using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// A regular polygon of numEdge sides inscribed in the drawing rect (an ellipse when the rect
    /// is not square), filled for fillAmount of a turn from startAngle (radians, 0 points right).
    /// </summary>
    public static class ImageFiller_Round
    {
        public static void Fill(Graphic graphic, Sprite sprite, VertexHelper toFill, float startAngle, int numEdge,
            float fillAmount, Vector2 skew, bool clockWise)
        {
            Fill(graphic, sprite, toFill, startAngle, numEdge, -1, fillAmount, skew, clockWise);
        }

        /// <summary>
        /// A thickness of 0 or less fills the centre; otherwise only a ring that wide is drawn.
        /// Vertex 2k is outer point k and 2k+1 the inner one (the centre when filled).
        /// </summary>
        public static void Fill(Graphic graphic, Sprite sprite, VertexHelper toFill, float startAngle, int numEdge,
            float thickness, float fillAmount, Vector2 skew, bool clockWise)
        {
            toFill.Clear();
            Color32 c32 = graphic.color;
            var v = GraphicTools.GetDrawingDimensions(graphic, sprite, false);
            var posR = new Rect(v.x, v.y, v.z - v.x, v.w - v.y);
            var uv = DataUtility.GetOuterUV(sprite);
            var uvR = new Rect(uv.x, uv.y, uv.z - uv.x, uv.w - uv.y);
            var matrix = MatrixUtils.Skew(skew);
            var radius = posR.size * 0.5f;
            var inner = thickness > 0 ? Vector2.Max(radius - Vector2.one * thickness, Vector2.zero) : Vector2.zero;

            var total = Mathf.PI * 2 * fillAmount;
            var step = Mathf.PI * 2 / numEdge;
            var count = Mathf.CeilToInt(fillAmount * numEdge);
            var dir = clockWise ? -1 : 1;
            for (var k = 0; k <= count; k++)
            {
                var a = startAngle + dir * Mathf.Min(k * step, total);
                var d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                var outer = posR.center + Vector2.Scale(d, radius);
                var near = posR.center + Vector2.Scale(d, inner);
                toFill.AddVert(matrix.MultiplyPoint(outer), c32, GraphicTools.TransferUV(outer, posR, uvR));
                toFill.AddVert(matrix.MultiplyPoint(near), c32, GraphicTools.TransferUV(near, posR, uvR));
                if (k == 0)
                    continue;
                var i = (k - 1) * 2;
                toFill.AddTriangle(i, i + 2, i + 3);
                if (thickness > 0)
                    toFill.AddTriangle(i + 3, i + 1, i);
            }
        }

        /// <summary>
        /// Inside the full ellipse and, without fillCenter, outside the inner one; fill amount and
        /// skew are ignored.
        /// </summary>
        internal static bool HitTest(Vector2 point, Graphic graphic, Sprite sprite, float thickness, bool fillCenter)
        {
            var v = GraphicTools.GetDrawingDimensions(graphic, sprite, false);
            var center = new Vector2((v.x + v.z) * 0.5f, (v.y + v.w) * 0.5f);
            var radius = new Vector2(v.z - v.x, v.w - v.y) * 0.5f;
            var p = point - center;
            if (sqr(p, radius) > 1)
                return false;
            var inner = radius - Vector2.one * thickness;
            return fillCenter || inner.x <= 0 || inner.y <= 0 || sqr(p, inner) >= 1;
        }

        private static float sqr(Vector2 p, Vector2 r)
        {
            return p.x * p.x / (r.x * r.x) + p.y * p.y / (r.y * r.y);
        }
    }
}
