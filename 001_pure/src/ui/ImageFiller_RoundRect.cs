/*
 * Builds a rounded-rectangle mesh for a UI graphic by tracing its outline as a path and filling
 * it. Fill measures the drawing rect and the sprite's outer UV rect, then walks four straight
 * edges and four corner curves through the skew matrix, emitting vertices via the GraphicTools
 * path calls. The static posR, uvR and c32 fields are set by Fill and read by the path helpers, so
 * those helpers are only valid inside a Fill call. The finished outline is triangulated as a fan
 * from its first vertex. HitTest checks a point against the plain drawing bounds.
 */
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace pure.ui
{
    public static class ImageFiller_RoundRect
    {
        private static Rect posR;
        private static Rect uvR;
        private static Color32 c32;

        public static void Fill(Graphic graphic, Sprite sprite, VertexHelper toFill, Vector2 ellipse, Vector2 skew, bool preservAspect)
        {
            toFill.Clear();
            if (sprite == null)
                return;

            c32 = graphic.color;
            int startIndex = toFill.currentVertCount;
            #region manual
            Vector4 v = GraphicTools.GetDrawingDimensions(graphic, sprite, preservAspect);
            // GetDrawingDimensions returns (xMin, yMin, xMax, yMax), so v = (-50, -20, 50, 20)
            // becomes a Rect at (-50, -20) with size 100 x 40.
            posR = new Rect(v.x, v.y, v.z - v.x, v.w - v.y);

            Vector4 uv = DataUtility.GetOuterUV(sprite);
            uvR = new Rect(uv.x, uv.y, uv.z - uv.x, uv.w - uv.y);

            Matrix4x4 matrix = MatrixUtils.Skew(skew);

            // paint borders
            move_to(toFill, posR.x + ellipse.x, posR.y, matrix);
            // Each corner curve uses the rect corner as its control point and ends ellipse.x or
            // ellipse.y in from that corner, matching where the next straight edge begins.
            line_to(toFill, posR.xMax - ellipse.x, posR.y, matrix);
            curve_to(toFill, posR.xMax, posR.y, posR.xMax, posR.y + ellipse.y, matrix);
            line_to(toFill, posR.xMax, posR.yMax - ellipse.y, matrix);
            curve_to(toFill, posR.xMax, posR.yMax, posR.xMax - ellipse.x, posR.yMax, matrix);
            line_to(toFill, posR.x + ellipse.x, posR.yMax, matrix);
            curve_to(toFill, posR.x, posR.yMax, posR.x, posR.yMax - ellipse.y, matrix);
            line_to(toFill, posR.x, posR.y + ellipse.y, matrix);
            // This last curve ends on the move_to start point, so the final vertex duplicates the
            // first.
            curve_to(toFill, posR.x, posR.y, posR.x + ellipse.x, posR.y, matrix);
            #endregion
            int endIndex = toFill.currentVertCount;
            int total = endIndex - startIndex;
            // Fan around the first vertex; the path ends on its start point, so the outline
            // closes without wrapping.
            for (int i = startIndex; i < endIndex - 2; ++i)
            {
                // Clear leaves startIndex at 0, so the relative and absolute indices coincide;
                // with total = 5 this adds (0,2,1), (0,3,2), (0,4,3), listing i+2 before i+1 to
                // set the winding.
                toFill.AddTriangle(startIndex, (i + 2 - startIndex) % total, (i + 1 - startIndex) % total);
            }
        }

        static void move_to(VertexHelper vh, float x, float y, Matrix4x4 matrix)
        {
            Vector3 p = matrix.MultiplyPoint(new Vector3(x, y, 0));
            // UV is derived from the already skewed point, mapped between posR and uvR, which were
            // captured in Fill before any path call.
            Vector2 uv = GraphicTools.TransferUV(p, posR, uvR);
            GraphicTools.MoveTo(vh, p, uv, c32);
        }
        static void line_to(VertexHelper vh, float x, float y, Matrix4x4 matrix)
        {
            Vector3 p = matrix.MultiplyPoint(new Vector3(x, y, 0));
            Vector2 uv = GraphicTools.TransferUV(p, posR, uvR);
            GraphicTools.LineTo(vh, p, uv, c32);
        }

        static void curve_to(VertexHelper vh, float cx, float cy, float x, float y, Matrix4x4 matrix)
        {
            Vector3 p1 = matrix.MultiplyPoint(new Vector3(x, y, 0));
            Vector3 p2 = matrix.MultiplyPoint(new Vector3(cx, cy, 0));
            Vector2 uv1 = GraphicTools.TransferUV(p1, posR, uvR);
            Vector2 uv2 = GraphicTools.TransferUV(p2, posR, uvR);
            // The control point and its UV are passed ahead of the end point and its UV.
            GraphicTools.CurveTo(vh, (Vector2)p2, p1, uv2, uv1, c32, 10);
        }

        internal static bool HitTest(Vector2 point, Graphic graphics, Sprite spr)
        {
            Vector4 v = GraphicTools.GetDrawingDimensions(graphics, spr, true);
            // Strict comparisons exclude points on the border, and the test ignores skew and the
            // rounded corners.
            return point.x > v.x && point.y > v.y
                && point.x < v.z && point.y < v.w;
        }
    }
}
