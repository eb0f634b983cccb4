using UnityEngine;

namespace game.ui
{
    /// <summary>
    /// One gradient band of PGradientText: colours a at the bottom and b at the top of rect;
    /// contours are its corners after rotation.
    /// </summary>
    internal class ColorArea
    {
        public Color a;
        public Color b;
        public Rect rect;
        public readonly Vector2[] contours = new Vector2[4];

        public Color Caculate(Vector2 pos, Matrix4x4 inv)
        {
            Vector2 p = inv.MultiplyPoint(pos);
            return Color.Lerp(a, b, rect.height > 0 ? (p.y - rect.y) / rect.height : 0);
        }
    }
}
