/*
 * Reads a file or part of one and returns its bytes as a managed array or in a native CppBuffer.
 * Each public read builds a path, passes it to read, which loads the whole file or a page, and
 * then to decode, which decompresses or slices the bytes; to_native then copies them into
 * unmanaged memory. The caller owns that memory and can free it through CppBufferGuard. Failures
 * from file access are caught and become null, and to_native turns null into -1.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using pure.refactor.serialize;

namespace pure.cpp
{
    /// <summary>
    /// Reads whole files or pages of them (a streaming asset under a root, a plain path, or a
    /// buffer in memory), optionally gzip-decompressed, into managed arrays or native CppBuffers.
    /// Int results are 0 on success and -1 on failure. Masked (Exor) content is not decoded: any
    /// read asking for Exor fails.
    /// </summary>
    public static class CppFileTools
    {
        public struct PageInfo
        {
            /// <summary>
            /// A negative size makes ReadAssetBlock and ReadFileBlock read the whole file, but
            /// ReadMemoryPage rejects it.
            /// </summary>
            public int size;
            public int offset;
            public CppFileReadMode mode;
            public int mask;
        }

        private static string join(string root, string name)
        {
            // A slash is added only when root lacks one: "a/" and "a" both join with "b" to give
            // "a/b".
            return root.EndsWith("/") ? root + name : root + "/" + name;
        }

        private static byte[] decode(byte[] raw, int offset, int size, CppFileReadMode mode)
        {
            // Exor is checked first, so Exor combined with Decompress also returns null.
            if ((mode & CppFileReadMode.Exor) != 0) return null;
            if ((mode & CppFileReadMode.Decompress) != 0) return ByteArrayTools.UnZip(raw, offset, size);
            // When the whole array is asked for, the array itself is returned without a copy.
            if (offset == 0 && size == raw.Length) return raw;
            var b = new byte[size];
            Buffer.BlockCopy(raw, offset, b, 0, size);
            return b;
        }

        private static byte[] read(string path, int offset, int size, CppFileReadMode mode)
        {
            try
            {
                if (!File.Exists(path)) return null;
                // The whole-file path ignores offset.
                if (size < 0)
                {
                    var all = File.ReadAllBytes(path);
                    return decode(all, 0, all.Length, mode);
                }
                var raw = new byte[size];
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    // ReadExactly throws EndOfStreamException if the file ends before size bytes;
                    // the catch below turns that into null.
                    fs.ReadExactly(raw, 0, size);
                }
                return decode(raw, 0, size, mode);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static int to_native(byte[] data, ref CppBuffer buffer)
        {
            if (data == null) return -1;
            // At least one byte is allocated, so an empty result still gets a non-zero pointer,
            // with size 0.
            buffer.ptr = Marshal.AllocHGlobal(Math.Max(1, data.Length));
            buffer.size = data.Length;
            Marshal.Copy(data, 0, buffer.ptr, data.Length);
            return 0;
        }

        public static bool ReadAsset(string root, string name, out byte[] ba)
        {
            // The literal 0 converts to a CppFileReadMode with no flags, which gives a plain read.
            return ReadAsset(root, name, 0, out ba);
        }

        public static bool ReadAsset(string root, string name, CppFileReadMode mode, out byte[] ba)
        {
            ba = read(join(root, name), 0, -1, mode);
            return ba != null;
        }

        public static int ReadAsset(string root, string name, CppFileReadMode mode, ref CppBuffer buffer)
        {
            return to_native(read(join(root, name), 0, -1, mode), ref buffer);
        }

        public static bool ReadFile(string path, CppFileReadMode mode, out byte[] ba)
        {
            ba = read(path, 0, -1, mode);
            return ba != null;
        }

        public static int ReadFile(string path, CppFileReadMode mode, ref CppBuffer buffer)
        {
            return to_native(read(path, 0, -1, mode), ref buffer);
        }

        public static int ReadAssetBlock(string root, string name, PageInfo info, ref CppBuffer buffer)
        {
            return to_native(read(join(root, name), info.offset, info.size, info.mode), ref buffer);
        }

        public static int ReadFileBlock(string path, PageInfo info, ref CppBuffer buffer)
        {
            return to_native(read(path, info.offset, info.size, info.mode), ref buffer);
        }

        public static int ReadMemoryPage(byte[] source, PageInfo info, ref CppBuffer buffer)
        {
            // Bounds are checked before decoding: with 100 source bytes, offset 90 and size 20
            // reach 110, so the result is -1.
            if (info.offset < 0 || info.size < 0 || info.offset + info.size > source.Length) return -1;
            return to_native(decode(source, info.offset, info.size, info.mode), ref buffer);
        }

        public static bool CopyStreamToPersistent(string streamRoot, string persistRoot, string file)
        {
            try
            {
                var src = join(streamRoot, file);
                if (!File.Exists(src)) return false;
                var dst = join(persistRoot, file);
                // Missing folders are created, and an existing destination is overwritten.
                Directory.CreateDirectory(Path.GetDirectoryName(dst));
                File.Copy(src, dst, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Owns the native memory a CppFileTools read puts into result and frees it on Dispose.
    /// </summary>
    public class CppBufferGuard : IDisposable
    {
        public CppBuffer result;

        public void Dispose()
        {
            if (result.ptr != IntPtr.Zero) Marshal.FreeHGlobal(result.ptr);
            // Resetting to default means a second Dispose frees nothing.
            result = default;
        }
    }
}
