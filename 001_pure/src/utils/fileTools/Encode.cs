/*
 * Hash helpers that turn MD5, SHA1 and CRC32 digests into lowercase hex strings. The file variants
 * open the file read-only, hash the whole stream and return an empty string when the file does not
 * exist. All formatting goes through hash_to_string, which falls back to one shared static
 * StringBuilder when the caller passes none. Crc32 plugs a table-driven, right-shifting CRC into
 * HashAlgorithm, so ComputeHash drives its HashCore and HashFinal steps. Encruption exposes the
 * string and byte MD5 helpers to Lua.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using pure.lua;
using pure.utils.debug;
using UnityEngine;
using XLua;

namespace pure.utils.fileTools
{
    public static class FileHash
    {
        /// <summary>
        /// Fallback buffer for hash_to_string: every caller that passes null shares this one
        /// instance, and it is emptied at the start of each call.
        /// </summary>
        private static StringBuilder s_default_builder = new StringBuilder();

        public static string hash_to_string(byte[] buffer, StringBuilder builder)
        {
            builder = builder ?? s_default_builder;
            // Resetting the length drops earlier content, so the returned string holds only this
            // buffer's hex.
            builder.Length = 0;
            for (var i = 0; i < buffer.Length; i++)
            {
                // Each byte becomes two lowercase hex digits: 0x0A becomes "0a", so a 16-byte MD5
                // digest yields 32 characters.
                builder.AppendFormat("{0:x2}", buffer[i]);
            }

            return builder.ToString();
        }

        public static string ComputeFileMD5(string file)
        {
            return ComputeFileMD5(file, null);
        }

        public static string ComputeFileMD5(string file, StringBuilder builder)
        {
            var m = string.Empty;
            // A missing file returns string.Empty rather than throwing.
            if (File.Exists(file))
            {
                using (FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Open,
                           System.IO.FileAccess.Read))
                {
                    var md = MD5.Create();

                    byte[] buffer = md.ComputeHash(fs);
                    // Clear releases the algorithm's resources once the digest bytes have been
                    // taken.
                    md.Clear();
                    m = FileHash.hash_to_string(buffer, builder);
                }
            }

            return m;
        }
        
        /// <summary>
        /// Hashes an in-memory byte array and formats it with the shared static builder.
        /// </summary>
        public static string ComputeMD5(Byte[] stream)
        {

            var md = MD5.Create();

            byte[] buffer = md.ComputeHash(stream);
            md.Clear();
            return FileHash.hash_to_string(buffer, null);
        }
        
        public static string ComputeMD5(string str)
        {
            // Encodes the text as UTF-8 before hashing, so the digest depends on that encoding as
            // well as on the characters.
            var e = Encoding.UTF8.GetBytes(str);
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] b = md5.ComputeHash(e);
            md5.Clear();
            return FileHash.hash_to_string(b, null);
        }
        
        public static string CompteCRC32(string file)
        {
            return CompteCRC32(file, null);
        }

        /// <summary>
        /// Follows the same flow as the file MD5 variant, but uses the Crc32 class below; its
        /// 4-byte result becomes 8 hex characters.
        /// </summary>
        public static string CompteCRC32(string file, StringBuilder builder)
        {
            var m = string.Empty;
            if (File.Exists(file))
            {
                using (FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Open,
                           System.IO.FileAccess.Read))
                {
                    var md = new Crc32();

                    byte[] buffer = md.ComputeHash(fs);
                    md.Clear();
                    m = FileHash.hash_to_string(buffer, builder);
                }
            }

            return m;
        }

        /// <summary>
        /// _tabel holds the 256-entry lookup table for the chosen polynomial, _seed is the starting
        /// register value, and _hash is the running register carried between HashCore calls.
        /// </summary>
        public class Crc32 : HashAlgorithm
        {
            public const UInt32 DEFAULT_POLYNOMIAL = 0xedb88320;
            /// <summary>
            /// Starting register value; both HashFinal and Compute invert the register bitwise at
            /// the end.
            /// </summary>
            public const UInt32 DEFAULT_SEED = 0xffffffff;
            /// <summary>
            /// Cache for the default polynomial's table, built on first use. Tables for any other
            /// polynomial are rebuilt on every call.
            /// </summary>
            private static UInt32[] defaultTable;

            private UInt32[] _tabel;
            private UInt32 _seed;
            private UInt32 _hash;

            private static UInt32[] InitializeTable(UInt32 polynomial)
            {
                if (polynomial == DEFAULT_POLYNOMIAL && defaultTable != null )
                    return defaultTable;

                var createTable = new UInt32[256];
                // For each byte value, runs eight steps: shift right, then XOR the polynomial if
                // the bit shifted out was 1. For example, i = 0 never has a set low bit, so
                // table[0] is 0.
                for (UInt32 i = 0; i < 256; i++)
                {
                    UInt32 entry = i;
                    for (UInt32 j = 0; j < 8; j++)
                        if ((entry & 1) == 1)
                            entry = (entry >> 1) ^ polynomial;
                        else
                            entry = entry >> 1;
                    createTable[i] = entry;
                }

                if (polynomial == DEFAULT_POLYNOMIAL)
                    defaultTable = createTable;

                return createTable;
            }

            private static UInt32 CaculateHash(UInt32[] table, UInt32 seed, byte[] buffer, int start, int size)
            {
                var hash = seed;
                // Covers buffer[start] through buffer[start + size - 1]. A size of 0 returns the
                // seed unchanged.
                for (var i = start; i < start + size; ++i)
                    hash = (hash >> 8) ^ table[buffer[i] ^ (hash & 0xff)];
                return hash;
            }

            private byte[] Uint32ToBigEndianByts(UInt32 x)
            {
                // Most significant byte first, so 0x12345678 becomes {0x12, 0x34, 0x56, 0x78} and
                // the hex string reads like the number.
                return new byte[]
                {
                    (byte) ((x >> 24) & 0xFF),
                    (byte) ((x >> 16) & 0xFF),
                    (byte) ((x >> 8) & 0xFF),
                    (byte) (x & 0xFF)
                };
            }

            public Crc32()
            {
                _tabel = InitializeTable(DEFAULT_POLYNOMIAL);
                _seed = DEFAULT_SEED;
                // Calling Initialize loads the seed, so a new instance can start hashing at once.
                Initialize();
            }

            public Crc32(UInt32 polynomial, UInt32 seed)
            {
                _tabel = InitializeTable(polynomial);
                _seed = seed;
                Initialize();
            }

            /// <summary>
            /// Resets the running register to the seed; both constructors call it before any data
            /// is fed.
            /// </summary>
            public override void Initialize()
            {
                _hash = _seed;
            }

            protected override void HashCore(byte[] buffer, int ibStart, int cbSize)
            {
                // Continues from the current register, so a stream may deliver its data over
                // several calls.
                _hash = CaculateHash(_tabel, _hash, buffer, ibStart, cbSize);
            }

            protected override byte[] HashFinal()
            {
                // Inverts the register, then converts it to big-endian bytes. Setting HashValue
                // also makes the result available through the Hash property.
                var hashBuffer = Uint32ToBigEndianByts(~_hash);
                this.HashValue = hashBuffer;
                return hashBuffer;
            }

            public static UInt32 Compute(byte[] buffer)
            {
                // One-shot form using the default polynomial and seed; it returns the inverted
                // register as a number rather than as bytes.
                return ~CaculateHash(InitializeTable(DEFAULT_POLYNOMIAL), DEFAULT_SEED, buffer, 0, buffer.Length);
            }

            public static UInt32 Compute(UInt32 seed, byte[] buffer)
            {
                return ~CaculateHash(InitializeTable(DEFAULT_POLYNOMIAL), seed, buffer, 0, buffer.Length);
            }

            public static UInt32 Compute(UInt32 polynomial, UInt32 seed, byte[] buffer)
            {
                // A non-default polynomial causes the 256-entry table to be rebuilt on each call.
                return ~CaculateHash(InitializeTable(polynomial), seed, buffer, 0, buffer.Length);
            }
        }

        
        
        public static string CompteSHA1(string file)
        {
            return CompteSHA1(file, null);
        }

        /// <summary>
        /// Follows the same flow as the file MD5 variant, with SHA1; its 20-byte digest yields 40
        /// hex characters.
        /// </summary>
        public static string CompteSHA1(string file, StringBuilder builder)
        {
            var m = string.Empty;
            if (File.Exists(file))
            {
                using (FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Open,
                           System.IO.FileAccess.Read))
                {
                    var md = SHA1.Create();

                    byte[] buffer = md.ComputeHash(fs);
                    md.Clear();
                    m = FileHash.hash_to_string(buffer, builder);
                }
            }

            return m;
        }
    }

    /// <summary>
    /// Lua-facing wrappers whose calls both end in FileHash.hash_to_string with the shared static
    /// builder.
    /// </summary>
    [LuaNameSpace]
    [LuaCallCSharp]
    public static class Encruption
    {
        [LuaNameSpace]
        public static string Md5(string str)
        {
            return FileHash.ComputeMD5(str);
        }
        
        [LuaNameSpace]
        public static string Md5Bytes(byte[] str)
        {
            return FileHash.ComputeMD5(str);
        }
    }
}
