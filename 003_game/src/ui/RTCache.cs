/*
 * Holds a width, height and hdr flag as a read-only value. The == and != operators, Equals and
 * IsSame all compare these three fields. The Vector2 constructor turns a float size into integer
 * sides of at least 64.
 */
using System;
using UnityEngine;

namespace game.ui
{
    public struct RTCache
    {
        internal readonly int w;
        internal readonly int h;
        internal readonly bool hdr;

        internal RTCache(int pw = 0, int ph = 0, bool phdar = false)
        {
            w = pw;
            h = ph;
            hdr = phdar;
        }

        /// <summary>
        /// Each side is cast to int, which drops the fraction, and then raised to at least 64. For
        /// example, a size of (30.7, 200.2) gives w = 64 and h = 200.
        /// </summary>
        internal RTCache(Vector2 size, bool phdar)
            : this(Math.Max((int) size.x, 64), Math.Max((int) size.y, 64), phdar)
        {
        }

        internal bool IsSame(RTCache c)
        {
            if (w != c.w) return false;
            if (h != c.h) return false;
            return hdr == c.hdr;
        }

        public static bool operator ==(RTCache lhs, RTCache rhs)
        {
            return lhs.w == rhs.w && lhs.h == rhs.h && lhs.hdr == rhs.hdr;
        }

        public static bool operator !=(RTCache lhs, RTCache rhs)
        {
            return !(lhs == rhs);
        }

        public override int GetHashCode()
        {
            int flag = hdr ? 1 : 0;
            return w ^ (h << 2) ^ (flag >> 2);
        }

        public override bool Equals(object other)
        {
            if (!(other is RTCache)) {
                return false;
            }

            RTCache c = (RTCache) other;
            return w == c.w && h == c.h && hdr == c.hdr;
        }
    }
}
