/*
 * Serialises a fully read AssetDB into the same layout that AssetDBDecoderV3 reads. Assets are
 * written first so that they fill a shared string pool, and the pool is then written as the string
 * block. The final buffer stores the string block before the data block, is compressed, and is
 * written to the path.
 */
using System;
using pure.database;
using pure.refactor.serialize;
using pure.utils.fileTools;

namespace pure.assetdb
{
    public struct AssetDBWriter
    {
        private readonly string  _path;
        private readonly AssetDB _db;

        public AssetDBWriter(string path, AssetDB db)
        {
            _path = path;
            _db   = db;
        }

        // [uint]magic
        // [int]version
        // [long]versionCode
        // context: [bin]strings, [bin]datas
        public void Write()
        {
            // A DB read with a type filter lacks sheets, so saving it is refused.
            if (_db.partRead)
            {
                throw new Exception("can not save a part read db");
            }

            using (ValuePool<string> pool = new ValuePool<string>())
            using (ByteWriter finalWriter = new ByteWriter())
            using (ByteWriter dataWriter = new ByteWriter())
            using (ByteWriter stringWriter = new ByteWriter())
            {
                // Sizes recorded by the decoder are used as capacity hints. A DB built in memory
                // has a total of zero, so this is skipped.
                if (_db.bufferSize.total > 0)
                {
                    finalWriter.Reserve(_db.bufferSize.total);
                    dataWriter.Reserve(_db.bufferSize.datas);
                    dataWriter.Reserve(_db.bufferSize.strings);
                }

                finalWriter.WriteUint(AssetDB.MAGIC_CODE);
                finalWriter.WriteInt(AssetDBDecoderV3.VERSION);
                finalWriter.WriteLong(_db.versionCode);

                // write_data must run before write_string. Assets add their strings to the pool
                // while they are written, so the pool is only complete afterwards.
                write_data(pool, dataWriter);
                write_string(pool, stringWriter);

                // 这个顺序存储是关键: 使得 resources.load 时候 string pool 是自有的数据
                finalWriter.WriteChild(stringWriter);
                finalWriter.WriteChild(dataWriter);
                finalWriter.Compress();
                FileTools.WriteFile(_path, finalWriter.ToBuffer());
            }
        }

        private void write_data(ValuePool<string> stringPool, ByteWriter to)
        {
            AssetWriteContext ctx = new AssetWriteContext
            {
                stringPool = stringPool,
            };

            foreach (AssetSheet sheet in _db)
            {
                // sheet
                ByteWriter work = new ByteWriter();
                // Each sheet block starts with its type and entry count, which is what Decode
                // reads before the assets.
                work.WriteInt((int) sheet.type);
                work.WriteInt(sheet.size);
                ctx.sheet = work;
                foreach (Asset asset in sheet)
                {
                    asset.WriteBytes(ctx);
                }

                to.WriteChild(work);
                // Each sheet gets its own writer, which is disposed right after WriteChild adds it
                // to the data block.
                work.Dispose();
            }
        }

        private static void write_string(ValuePool<string> stringPool, ByteWriter ba)
        {
            // The count comes first, then the strings in pool order. Index i in the pool therefore
            // matches entry i of AssetReadContext.strings when read back.
            ba.WriteInt(stringPool.Count);
            for (int i = 0; i < stringPool.Count; i++)
            {
                ba.WriteString(stringPool[i]);
            }
        }
    }
}
