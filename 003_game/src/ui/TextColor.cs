/*
 * Resolves text colours from a mutable name table seeded with ten Unity colours. It also converts
 * between Color and eight-digit RRGGBBAA hex strings. Any lookup or parse failure returns false
 * and sets the colour to black.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace game.ui
{
    
    public static class TextColor
    {
        private static readonly Dictionary<string, Color> colorPool;

        static TextColor()
        {
            colorPool = new Dictionary<string, Color>();
            colorPool.Add("white", Color.white);
            colorPool.Add("red", Color.red);
            colorPool.Add("blue", Color.blue);
            colorPool.Add("clear", Color.clear);
            colorPool.Add("cyan", Color.cyan);
            colorPool.Add("green", Color.green);
            colorPool.Add("magenta", Color.magenta);
            colorPool.Add("yellow", Color.yellow);
            colorPool.Add("gray", Color.gray);
            colorPool.Add("black", Color.black);
        }

        /// <summary>
        /// Overwrites an existing name, built-in names included, or adds a new one.
        /// </summary>
        public static void SetColor(string name, Color color)
        {
            if (colorPool.ContainsKey(name))
            {
                colorPool[name] = color;
                return;
            }

            colorPool.Add(name, color);
        }

        public static bool TryGetColor(string name, out Color color)
        {
            if (colorPool.TryGetValue(name, out color))
                return true;

            color = Color.black;
            return false;
        }

        public static bool TryHexToColor(string hex, out Color color)
        {
            if (string.IsNullOrEmpty(hex))
            {
                color = Color.black;
                return false;
            }

            // One leading "#" or "0x" prefix is stripped; the rest goes straight to the hex
            // parser.
            if (hex.StartsWith("#"))
                hex = hex.Substring(1, hex.Length - 1);
            else if (hex.StartsWith("0x"))
                hex = hex.Substring(2, hex.Length - 2);

            // The digits form a right-aligned 32-bit RRGGBBAA value. "#ff000080" gives r 1, g 0, b
            // 0 and a 128/255. The six digits "ff0000" read as 0x00ff0000, giving r 0, g 1, b 0
            // and a 0.
            if (uint.TryParse(hex, NumberStyles.HexNumber, null, out uint rgba))
            {
                color = new Color()
                {
                    r = ((rgba & 0xff000000) >> 24) / 255f,
                    g = ((rgba & 0x00ff0000) >> 16) / 255f,
                    b = ((rgba & 0x0000ff00) >> 8) / 255f,
                    a = (rgba & 0x000000ff) / 255f
                };
                return true;
            }

            color = Color.black;
            return false;
        }

        public static string Color2Hex(Color color)
        {
            // Each channel is scaled by 255 and truncated, so 0.5 becomes 127 (7f). Color.red
            // yields "#ff0000ff", in lower case.
            var rgba = (uint) (color.r * 255f) << 24 | (uint) (color.g * 255f) << 16 |
                      (uint) (color.b * 255f) << 8 | (uint) (color.a * 255f);
            return '#' + string.Format("{0:x8}", rgba);
        }
    }
}
