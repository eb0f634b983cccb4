/*
 * Helpers for pooled-string indexes and gzip compression of byte ranges. ReadString and
 * WriteString convert between strings and string-table indexes. UnZip and Zip pass data through
 * MemoryStream and GZipStream and return new arrays.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace pure.refactor.serialize
{
    /// <summary>
    /// Pooled strings are stored as their int index in the shared string table (-1 for null);
    /// compressed data is gzip.
    /// </summary>
    public static class ByteArrayTools
    {
        public static string ReadString(IByteReader ba, IList<string> strings)
        {
            int index = ba.ReadInt();
            // -1 and any other negative index give null; an index past the end of the table throws
            // from the list.
            return index < 0 ? null : strings[index];
        }

        public static void WriteString(ByteWriter ba, string str, ValuePool<string> stringPool)
        {
            ba.WriteInt(str == null ? -1 : stringPool.IndexOf(str));
        }

        public static byte[] UnZip(this byte[] buffer)
        {
            return UnZip(buffer, 0, buffer.Length);
        }

        public static byte[] UnZip(byte[] buffer, int offset, int count)
        {
            using (var input = new GZipStream(new MemoryStream(buffer, offset, count), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                // Reads the gzip stream to its end, so the output holds the whole decompressed
                // payload.
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        public static byte[] Zip(byte[] buffer, int offset, int count)
        {
            using (var output = new MemoryStream())
            {
                // The inner using must close before ToArray. Closing writes gzip's final block and
                // footer, and reading earlier would give truncated data.
                using (var zip = new GZipStream(output, CompressionLevel.Optimal))
                {
                    zip.Write(buffer, offset, count);
                }
                return output.ToArray();
            }
        }
    }
}
