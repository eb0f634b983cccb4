/*
 * Converts colours to and from hex strings and 32-bit integers packed as RGBA, with red in the top
 * byte.
 */
using System.Globalization;
using UnityEngine;

namespace pure.utils.color
{
    public static class ColorUtils
    {
        /// <summary>
        /// "#RRGGBB" or "#RRGGBBAA" (the # is optional); anything else gives black.
        /// </summary>
        public static Color Html2Color(this string html)
        {
            var hex = html == null ? string.Empty : html.TrimStart('#');
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, null, out var v))
                return Color.black;
            // Six digits get an opaque alpha byte: "FF8000" becomes 0xFF8000FF, that is r 255, g
            // 128, b 0, a 255.
            if (hex.Length == 6)
                v = v << 8 | 0xff;
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public static Color IntToColor(int value)
        {
            var v = (uint)value;
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public static int ColorToInt(Color color)
        {
            Color32 c = color;
            // A red byte of 128 or more sets the sign bit, so white gives -1; IntToColor casts
            // back through uint and restores the same bytes.
            return c.r << 24 | c.g << 16 | c.b << 8 | c.a;
        }

        /// <summary>
        /// "RRGGBBAA" without '#', the form StringToColor reads back.
        /// </summary>
        public static string ColorToString(Color color)
        {
            // X8 prints a negative int as its eight-digit two's complement, so white gives
            // FFFFFFFF.
            return ColorToInt(color).ToString("X8");
        }

        public static Color StringToColor(string value)
        {
            return value.Html2Color();
        }
    }
}
