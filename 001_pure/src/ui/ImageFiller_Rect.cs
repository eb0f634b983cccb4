using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace pure.ui
{
    public static class ImageFiller_Rect
    {
        /// <summary>
        /// Shared by the helpers below, so calls must not overlap.
        /// </summary>
        private static Rect posR;
        private static Rect uvR;
        private static Color32 c32;
        private static Matrix4x4 matrix;

        public static void Fill(Graphic graphic, Sprite sprite, VertexHelper toFill, bool keepAspect, Vector2 skew)
        {
            var v = begin(graphic, sprite, toFill, keepAspect, skew);
            for (var i = 0; i < 4; i++)
                add(toFill, corner(v, i));
            toFill.AddTriangle(0, 1, 2);
            toFill.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Only a band thickness wide along the inside of the edges: vertex 2i is outer corner i and
        /// 2i+1 the inner one.
        /// </summary>
        public static void Fill(Graphic graphic, Sprite sprite, VertexHelper toFill, bool keepAspect, Vector2 skew, float thickness)
        {
            var v = begin(graphic, sprite, toFill, keepAspect, skew);
            var t = Mathf.Min(thickness, Mathf.Min(posR.width, posR.height) * 0.5f);
            var inner = new Vector4(v.x + t, v.y + t, v.z - t, v.w - t);
            for (var i = 0; i < 4; i++)
            {
                add(toFill, corner(v, i));
                add(toFill, corner(inner, i));
            }

            for (var i = 0; i < 4; i++)
            {
                var j = (i + 1) % 4;
                toFill.AddTriangle(i * 2, j * 2, j * 2 + 1);
                toFill.AddTriangle(j * 2 + 1, i * 2 + 1, i * 2);
            }
        }

        /// <summary>
        /// The same test as the rounded rect: the unskewed drawing rect with aspect preserved.
        /// </summary>
        internal static bool HitTest(Vector2 point, Graphic graphics, Sprite spr)
        {
            return ImageFiller_RoundRect.HitTest(point, graphics, spr);
        }

        private static Vector4 begin(Graphic graphic, Sprite sprite, VertexHelper toFill, bool keepAspect, Vector2 skew)
        {
            toFill.Clear();
            c32 = graphic.color;
            var v = GraphicTools.GetDrawingDimensions(graphic, sprite, keepAspect);
            posR = new Rect(v.x, v.y, v.z - v.x, v.w - v.y);
            var uv = DataUtility.GetOuterUV(sprite);
            uvR = new Rect(uv.x, uv.y, uv.z - uv.x, uv.w - uv.y);
            matrix = MatrixUtils.Skew(skew);
            return v;
        }

        // Corners in the order bottom-left, top-left, top-right, bottom-right.
        private static Vector2 corner(Vector4 v, int i)
        {
            return new Vector2(i < 2 ? v.x : v.z, i == 0 || i == 3 ? v.y : v.w);
        }

        // UVs come from the unskewed point, so the whole sprite follows the skew.
        private static void add(VertexHelper vh, Vector2 p)
        {
            vh.AddVert(matrix.MultiplyPoint(p), c32, GraphicTools.TransferUV(p, posR, uvR));
        }
    }
}
