using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// Path helpers for building UI meshes: MoveTo and LineTo add a vertex and CurveTo continues
    /// from the last one, so paths must not be built from two threads at once.
    /// </summary>
    public static class GraphicTools
    {
        private static Vector2 s_pos;
        private static Vector2 s_uv;

        /// <summary>
        /// Where the sprite's visible pixels go inside the graphic's rect, as (left, bottom, right,
        /// top). With preserveAspect the sprite is fitted into the rect and placed by the pivot.
        /// </summary>
        public static Vector4 GetDrawingDimensions(Graphic graphic, Sprite sprite, bool preserveAspect)
        {
            var padding = DataUtility.GetPadding(sprite);
            var size = sprite.rect.size;
            var r = graphic.GetPixelAdjustedRect();
            var v = new Vector4(padding.x / size.x, padding.y / size.y, (size.x - padding.z) / size.x, (size.y - padding.w) / size.y);
            if (preserveAspect && size.sqrMagnitude > 0)
            {
                var ratio = size.x / size.y;
                var pivot = graphic.rectTransform.pivot;
                if (ratio > r.width / r.height)
                {
                    var h = r.height;
                    r.height = r.width / ratio;
                    r.y += (h - r.height) * pivot.y;
                }
                else
                {
                    var w = r.width;
                    r.width = r.height * ratio;
                    r.x += (w - r.width) * pivot.x;
                }
            }

            return new Vector4(r.x + r.width * v.x, r.y + r.height * v.y, r.x + r.width * v.z, r.y + r.height * v.w);
        }

        /// <summary>
        /// Maps a position inside posRect linearly onto uvRect.
        /// </summary>
        public static Vector2 TransferUV(Vector2 pos, Rect posRect, Rect uvRect)
        {
            return new Vector2(uvRect.x + (pos.x - posRect.x) / posRect.width * uvRect.width,
                uvRect.y + (pos.y - posRect.y) / posRect.height * uvRect.height);
        }

        public static void MoveTo(VertexHelper vh, Vector3 pos, Vector2 uv, Color32 color)
        {
            LineTo(vh, pos, uv, color);
        }

        public static void LineTo(VertexHelper vh, Vector3 pos, Vector2 uv, Color32 color)
        {
            vh.AddVert(pos, color, uv);
            s_pos = pos;
            s_uv = uv;
        }

        /// <summary>
        /// Quadratic Bezier from the last point through control to end, in segments vertices.
        /// </summary>
        public static void CurveTo(VertexHelper vh, Vector2 control, Vector2 end, Vector2 uvControl, Vector2 uvEnd, Color32 color, int segments)
        {
            Vector2 from = s_pos, uvFrom = s_uv;
            for (var i = 1; i <= segments; i++)
            {
                var t = (float)i / segments;
                var a = (1 - t) * (1 - t);
                var b = 2 * (1 - t) * t;
                var c = t * t;
                LineTo(vh, from * a + control * b + end * c, uvFrom * a + uvControl * b + uvEnd * c, color);
            }
        }
    }
}
