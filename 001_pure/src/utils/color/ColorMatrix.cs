/*
 * Four colour adjustment values packed into a Vector4 and back, as brightness, contrast,
 * saturation and hue in x, y, z and w; the two casts are exact inverses.
 */
using System;
using UnityEngine;

namespace pure.utils.color
{
    [Serializable]
    public struct ColorMatrix
    {
        public float brightness;
        public float contrast;
        public float saturation;
        public float hue;

        public static explicit operator Vector4(ColorMatrix m)
        {
            return new Vector4(m.brightness, m.contrast, m.saturation, m.hue);
        }

        public static explicit operator ColorMatrix(Vector4 v)
        {
            return new ColorMatrix { brightness = v.x, contrast = v.y, saturation = v.z, hue = v.w };
        }
    }
}
