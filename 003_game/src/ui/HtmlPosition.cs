/*
 * Reads x, y, width, height and size attributes from a tag string with regexes, setting a flag for
 * each one that parses. ReadQuad finds the screen rectangle of one character quad in a
 * VertexHelper, offsets it by the x and y fractions, and collapses that quad in the mesh.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui
{
    public struct HtmlPosition
    {
        /// <summary>
        /// Only x and y accept a minus sign. A trailing '%' is captured, but float.TryParse rejects
        /// it, so such a value counts as missing.
        /// </summary>
        private static readonly Regex reg_x = new Regex("x=(-?\\d*\\.?\\d+%?)");
        private static readonly Regex reg_y = new Regex("y=(-?\\d*\\.?\\d+%?)");
        private static readonly Regex reg_w = new Regex("width=(\\d*\\.?\\d+%?)");
        private static readonly Regex reg_h = new Regex("height=(\\d*\\.?\\d+%?)");
        private static readonly Regex reg_s = new Regex("size=(\\d*\\.?\\d+%?)");

        [Flags]
        public enum ValueValid
        {
            Xok = 1,
            Yok = 1 << 1,
            Wok = 1 << 2,
            Hok = 1 << 3,
            SizeOk = 1 << 4,
        }

        public float x;
        public float y;
        public float w;
        public float h;
        public float size;
        public ValueValid valid;

        /// <summary>
        /// v stays 0 when the pattern is absent or does not parse.
        /// </summary>
        private static bool read_float(string str, Regex reg, out float v)
        {
            v = 0;
            Match match = reg.Match(str);
            return match.Success && float.TryParse(match.Groups[1].Value, out v);
        }

        /// <summary>
        /// "&lt;quad width=32 height=32 x=0.5&gt;" gives w 32, h 32, x 0.5, and valid = Xok|Wok|Hok
        /// (13); the other fields stay 0.
        /// </summary>
        public static HtmlPosition Read(string str)
        {
            HtmlPosition pos = default(HtmlPosition);

            if (read_float(str, reg_x, out pos.x)) pos.valid |= ValueValid.Xok;
            if (read_float(str, reg_y, out pos.y)) pos.valid |= ValueValid.Yok;
            if (read_float(str, reg_w, out pos.w)) pos.valid |= ValueValid.Wok;
            if (read_float(str, reg_h, out pos.h)) pos.valid |= ValueValid.Hok;
            if (read_float(str, reg_s, out pos.size)) pos.valid |= ValueValid.SizeOk;

            return pos;
        }

        /// <summary>
        /// Quad pos owns vertices pos*4 to pos*4+3, so pos 2 needs at least 12 vertices or the
        /// method returns false with an empty rect.
        /// </summary>
        public static bool ReadQuad(int pos, HtmlPosition hpos, VertexHelper vbo, out Rect rect)
        {
            rect = default(Rect);
            if (pos * 4 + 3 >= vbo.currentVertCount)
            {
                return false;
            }

            // Every vertex of the quad is overwritten with a copy of the first one with uv0
            // zeroed, which collapses the quad to one point. Each original position is read before
            // its overwrite, so the bounds still use the real quad.
            UIVertex right = default(UIVertex);
            int index = (pos * 4);
            vbo.PopulateUIVertex(ref right, index);
            Vector2 extMax = Vector2.one * float.MinValue;
            Vector2 extMin = Vector2.one * float.MaxValue;

            for (int f = 0; f < 4; f++)
            {
                UIVertex vertex = default(UIVertex);
                vbo.PopulateUIVertex(ref vertex, index + f);
                right.uv0 = default(Vector2);
                vbo.SetUIVertex(right, index + f);

                var pt = vertex.position;
                // Each position is lowered by 4 units before it enters the bounds.
                pt.y -= 4;
                for (int i = 0; i < 2; i++)
                {
                    extMin[i] = Mathf.Min(pt[i], extMin[i]);
                    extMax[i] = Mathf.Max(pt[i], extMax[i]);
                }
            }

            rect = new Rect(extMin, (extMax - extMin));
            // The offsets are fractions of the size: width 20 with x 0.5 moves the rect right by
            // 10.
            if ((hpos.valid & ValueValid.Xok) != 0) rect.x += rect.width * hpos.x;
            if ((hpos.valid & ValueValid.Yok) != 0) rect.y += rect.height * hpos.y;
            return true;
        }
    }
}
