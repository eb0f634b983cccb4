// HashCode names this MD5 value type in every file of the assembly, not System.HashCode.
global using HashCode = pure.utils.mathTools.HashCode;
using System;
using System.Globalization;

namespace pure.utils.mathTools
{
    /// <summary>
    /// A 16-byte MD5 value; ToString gives the 32 lowercase hex digits used in cached file names.
    /// </summary>
    public struct HashCode : IEquatable<HashCode>
    {
        /// <summary>
        /// Equal to default(HashCode), so Empty() is true for it.
        /// </summary>
        public static readonly HashCode Zero = new HashCode();

        /// <summary>
        /// The first eight bytes of the digest, big-endian.
        /// </summary>
        private ulong _high;
        private ulong _low;

        public HashCode(ulong high, ulong low)
        {
            _high = high;
            _low = low;
        }

        public bool Empty() { return _high == 0 && _low == 0; }

        /// <summary>
        /// The upper 32 bits of _low.
        /// </summary>
        public int m2 { get { return (int)(_low >> 32); } }

        /// <summary>
        /// The lower 32 bits of _low.
        /// </summary>
        public int m3 { get { return (int)_low; } }

        public long ToLong() { return (long)(_high ^ _low); }

        /// <summary>
        /// Reads the first 16 bytes big-endian, e.g. bytes 00..0F give _high 0x0001020304050607 and
        /// _low 0x08090A0B0C0D0E0F.
        /// </summary>
        public static explicit operator HashCode(byte[] md5)
        {
            ulong h = 0, l = 0;
            for (int i = 0; i < 8; i++) h = (h << 8) | md5[i];
            for (int i = 8; i < 16; i++) l = (l << 8) | md5[i];
            return new HashCode(h, l);
        }

        /// <summary>
        /// The inverse of the byte-array cast, so the round trip gives back the same 16 bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            var b = new byte[16];
            for (int i = 0; i < 8; i++)
            {
                b[i] = (byte)(_high >> (56 - i * 8));
                b[i + 8] = (byte)(_low >> (56 - i * 8));
            }
            return b;
        }

        /// <summary>
        /// Null or empty gives Zero. Otherwise the first 16 hex digits fill _high and the next 16
        /// fill _low, so the text needs at least 32 characters.
        /// </summary>
        public static HashCode Parse(string str)
        {
            if (string.IsNullOrEmpty(str)) return Zero;
            return new HashCode(ulong.Parse(str.Substring(0, 16), NumberStyles.HexNumber),
                ulong.Parse(str.Substring(16, 16), NumberStyles.HexNumber));
        }

        public bool Equals(HashCode other) { return _high == other._high && _low == other._low; }

        public override bool Equals(object obj) { return obj is HashCode other && Equals(other); }

        /// <summary>
        /// XOR of the halves gives an equal hash for equal values.
        /// </summary>
        public override int GetHashCode() { return (_high ^ _low).GetHashCode(); }

        public static bool operator ==(HashCode a, HashCode b) { return a.Equals(b); }

        public static bool operator !=(HashCode a, HashCode b) { return !a.Equals(b); }

        /// <summary>
        /// "x16" pads each half to 16 digits, so the text is always 32 characters long and Parse
        /// reads it back.
        /// </summary>
        public override string ToString() { return _high.ToString("x16") + _low.ToString("x16"); }
    }
}
