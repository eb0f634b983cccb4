/*
 * An integer rectangle with x and y at its minimum corner, for overlap and containment tests, and
 * convertible to a Unity Rect.
 */
using System;
using UnityEngine;

namespace pure.utils.atlaspack
{
    [Serializable]
    public struct IntRect
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public IntRect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public int xMax => x + width;
        public int yMax => y + height;

        /// <summary>
        /// True when the areas share some inside; rects that only touch do not overlap.
        /// </summary>
        public bool Overlaps(IntRect other)
        {
            return other.xMax > x && other.x < xMax && other.yMax > y && other.y < yMax;
        }

        /// <summary>
        /// Edges may coincide, so a rect contains itself: (0,0,10,10) contains (5,5,5,5), whose max
        /// corner (10,10) lies on the edge.
        /// </summary>
        public bool Contains(IntRect other)
        {
            return other.x >= x && other.y >= y && other.xMax <= xMax && other.yMax <= yMax;
        }

        public static bool operator ==(IntRect a, IntRect b)
        {
            // Equal only when all four fields match.
            return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        }

        public static bool operator !=(IntRect a, IntRect b)
        {
            return !(a == b);
        }

        public static explicit operator Rect(IntRect r)
        {
            // Keeps every field as it is, with no flip of y.
            return new Rect(r.x, r.y, r.width, r.height);
        }
    }
}
