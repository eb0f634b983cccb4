/*
 * Loads bundle.ver from streaming assets or from the persistent cache path. The native file tools
 * decompress it, and the result is decoded into a new AssetDB, optionally limited to some sheet
 * types. The native buffer belongs to the guard and is released when its using block ends, after
 * decoding. Each reader then attaches the matching VersionData when it can be read, and tags the
 * DB with the storage it came from.
 */
using pure.cpp;
using pure.refactor.serialize;
using pure.utils.fileTools;

namespace pure.assetdb
{
    public struct AssetDBReader
    {
        private const string NAME = "bundle.ver";

        public static bool ReadStream(AssetType[] sheets, out AssetDB db)
        {
            db = null;
            using (CppBufferGuard guard = new CppBufferGuard())
            {
                int err = CppFileTools.ReadAsset(FileTools.streamAssetAssetsPath, NAME, CppFileReadMode.Decompress,
                    ref guard.result);
                // A non-zero error code returns false with db still null. Exceptions thrown by the
                // decoder are not caught here and reach the caller.
                if (err != 0)
                {
                    return false;
                }

                db = new AssetDB();
                bool ok;

                using (UnsafeByteReader source = new UnsafeByteReader(in guard.result))
                {
                    new AssetDBDecoder(db, sheets).Decode(source);
                }

                VersionData ver = new VersionData();
                ok = ver.ReadStream();
                // A version that cannot be read still returns true. The DB simply has no version
                // set.
                if (ok)
                {
                    db.SetVersion(ver);
                }
                db.SetStorage(StoragePath.Stream);
                return true;
            }
        }

        /// <summary>
        /// A null sheet list means every sheet is decoded, so the resulting DB can be saved.
        /// </summary>
        public static bool ReadStream(out AssetDB db)
        {
            return ReadStream(null, out db);
        }

        public static bool ReadCurrent(AssetType[] sheets, out AssetDB db)
        {
            string path = FileTools.persistentCachePath + "/" + NAME;
            db = null;

            using (CppBufferGuard guard = new CppBufferGuard())
            {
                int err = CppFileTools.ReadFile(path, CppFileReadMode.Decompress, ref guard.result);
                if (err != 0)
                {
                    return false;
                }

                db = new AssetDB();
                bool ok;

                using (UnsafeByteReader source = new UnsafeByteReader(in guard.result))
                {
                    new AssetDBDecoder(db, sheets).Decode(source);
                }

                VersionData ver = new VersionData();
                ok = ver.ReadCurrent();
                if (ok)
                {
                    db.SetVersion(ver);
                }

                db.SetStorage(StoragePath.Persist);
                return true;
            }
        }

        public static bool ReadCurrent(out AssetDB db)
        {
            return ReadCurrent(null, out db);
        }
    }
}
