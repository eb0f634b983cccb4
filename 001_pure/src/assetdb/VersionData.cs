/*
 * Packs an application version into one long and an SDK version into a second long with the same
 * layout: major in the top 16 bits, minor in the next 16 bits, and point in the low 32 bits.
 * Values can be compared, formatted and turned into a directory name. They are serialised as 16
 * bytes, version first, through the unsafe byte reader and writer, and can be loaded from
 * streaming assets or from a file path.
 */
using System;
using JetBrains.Annotations;
using pure.assetdb;
using pure.cpp;
using pure.lua;
using pure.refactor.serialize;
using pure.utils.fileTools;
using XLua;

namespace pure.assetdb
{
    [LuaCallCSharp, LuaNameSpace]
    public struct VersionData : IEquatable<VersionData>
    {
        public override string ToString()
        {
            // Major and minor are cast to ushort, so a raw field of 0xFFFF prints as 65535 rather
            // than -1.
            return $"{(ushort) major}.{(ushort) minor}.{point}";
        }

        public string sdkName => $"{(ushort) sdkMajor}.{(ushort) sdkMinor}.{sdkPoint}";
        
        public long version { get; private set; }//major:16 minor:16 point:32

        public long sdkVer { get; private set; }

        /// <summary>
        /// The top 32 bits of sdkVer, which hold sdkMajor and sdkMinor together.
        /// </summary>
        public int minimumSdk => (int)(sdkVer >> 32);

        [BlackList]
        public bool Equals(VersionData other) { return version == other.version && sdkVer == other.sdkVer; }

        [BlackList]
        public override bool Equals(object obj) { return obj is VersionData && Equals((VersionData) obj); }

        [BlackList]
        public override int GetHashCode()
        {
            // Shifts bind tighter than ^, so this evaluates as major ^ (minor << 2) ^ (point >>
            // 2).
            return this.major ^ this.minor << 2 ^ this.point >> 2;
        }

        [BlackList]
        public static bool operator ==(VersionData a, VersionData b) { return a.version == b.version; }

        [BlackList]
        public static bool operator !=(VersionData a, VersionData b) { return !(a == b); }

        [BlackList]
        public static bool operator >(VersionData a, VersionData b) { return a.version > b.version; }

        [BlackList]
        public static bool operator <(VersionData a, VersionData b) { return a.version < b.version; }

        [BlackList]
        public static bool operator >=(VersionData a, VersionData b) { return a.version >= b.version; }

        [BlackList]
        public static bool operator <=(VersionData a, VersionData b) { return a.version <= b.version; }

        [BlackList, PublicAPI]
        public unsafe void Read(byte[] buf)
        {
            fixed (byte* ptr = buf)
            {
                // Reads two longs in order: the first eight bytes become version and the next
                // eight become sdkVer.
                UnsafeByteReader br = new UnsafeByteReader(ptr, 0, buf.Length);
                this.version = br.ReadLong();
                this.sdkVer  = br.ReadLong();
            }
        }

        [BlackList, PublicAPI]
        public unsafe byte[] ToBuffer()
        {
            var buf = new byte[2 * sizeof(long)];
            fixed (byte* ptr = buf)
            {
                UnsafeByteWriter wa  = new UnsafeByteWriter(ptr, buf.Length);
                wa.WriteLong(this.version);
                wa.WriteLong(sdkVer);
            }
            return buf;
        }

        [BlackList,PublicAPI]
        public short major => (short) (version >> 3 * 16 & 0xffff);

        [BlackList,PublicAPI]
        public short minor => (short) (version >> 2 * 16 & 0xffff);

        [BlackList,PublicAPI]
        public int point => (int) (version & 0xffffffff);

        [BlackList,PublicAPI]
        public short sdkMajor => (short) (sdkVer >> 3 * 16 & 0xffff);

        [BlackList,PublicAPI]
        public short sdkMinor => (short) (sdkVer >> 2 * 16 & 0xffff);

        [BlackList,PublicAPI]
        public int sdkPoint => (int) (sdkVer & 0xffffffff);

        [BlackList]
        public string directory => $"{major}_{minor}_{point}";

        [BlackList,PublicAPI]
        public unsafe VersionData    Parse(long val)
        {
            var buf = new byte[2 * sizeof(long)];
            fixed (byte* ptr = buf)
            {
                UnsafeByteWriter wa  = new UnsafeByteWriter(ptr, buf.Length);
                wa.WriteLong(val);
                wa.WriteLong(val);
            }
            Read(buf);
            return this;
        }

        [BlackList,PublicAPI]
        public void Write(string file) { FileTools.WriteFile(file, ToBuffer()); }

        [BlackList,PublicAPI]
        public void Write() { Write(HotfixDll.currentVersionFile); }

        [BlackList]
        public const string FILE = "version.ver";

        [BlackList,PublicAPI]
        public bool ReadStream()
        {
            // When the file is not found, returns false and leaves both fields unchanged.
            if (CppFileTools.ReadAsset(FileTools.streamAssetAssetsPath, FILE, out var buf))
            {
                Read(buf);
                return true;
            }

            return false;
        }

        [BlackList,PublicAPI]
        public bool Read(string file)
        {
            if (FileTools.ReadFile(file, out var buf))
            {
                Read(buf);
                return true;
            }

            return false;
        }

        [BlackList,PublicAPI]
        public bool ReadCurrent() { return Read(HotfixDll.currentVersionFile); }
    }

    [BlackList,PublicAPI]
    public class VesionCache
    {
        
        public AssetDB db;
        public VersionData        ver;
    }
}
