/*
 * Reads the version 3 binary asset database laid out below into an existing AssetDB. Decode checks
 * the magic and version, reads the version code, then the string block and the data block. Each
 * asset is created by AssetFactory from its own type tag and reads itself through a shared
 * AssetReadContext that carries the string list. With a type filter, sheets of other types are
 * skipped whole and the DB is marked partRead. The byte size of each part is stored on the DB for
 * AssetDBWriter.
 */
using System;
using System.Collections.Generic;
using pure.refactor.serialize;

namespace pure.assetdb
{
    // 二进制格式
    // [ uint ] magic 2874143930
    // [ int  ] version
    // [ long ] versionCode
    // [ bin  ] strings { [ int ] count, [string]... }
    // [ bin  ] datas { {[int] type, [int] count, {[int] type, asset}[]}... }
    public struct AssetDBDecoderV3
    {
        public const int VERSION = 3;

        private AssetDB _db;
        /// <summary>
        /// A null value means every sheet is read.
        /// </summary>
        private AssetType[] _types;
        /// <summary>
        /// Collects the total, string and data sizes. Decode copies it to the DB at the end.
        /// </summary>
        private AssetDB.BufferSize _size;

        public AssetDBDecoderV3(AssetDB mgt, AssetType[] ts)
        {
            _db    = mgt;
            _types = ts;
            _size  = default;
        }

        // [bin]strings { int count, [string]... }
        // [bin]datas { {[int] type, [int] count, [bin] asset_bin... }... }
        private void read_context(AssetReadContext ctx, IByteReader source)
        {
            List<string> strings = new List<string>();

            // Strings are read until this child block is empty. The count only sets the list
            // capacity.
            IByteReader reader = source.ReadChild();
            // This is taken before the count is read, so it covers the whole string block.
            _size.strings = reader.byteAvailable;
            int count = reader.ReadInt();

            strings.Capacity = count;
            while (reader.byteAvailable > 0)
            {
                strings.Add(reader.ReadString());
            }

            ctx.strings = strings;
            // The data block is kept as a reader, and Decode walks it sheet by sheet.
            ctx.datas = source.ReadChild();

            _size.datas = ctx.datas.byteAvailable;
        }

        private bool ok_read(AssetType a)
        {
            if (_types == null)
            {
                return true;
            }

            for (int i = 0; i < _types.Length; i++)
            {
                if (_types[i] == a)
                {
                    return true;
                }
            }

            return false;
        }

        // [uint]magic
        // [int]version
        // [long]versionCode
        // context: [bin]strings, [bin]datas
        public void Decode(IByteReader source)
        {
            // A filtered read cannot hold the full database, which is why the writer checks this
            // flag.
            if (_types != null)
            {
                _db.partRead = true;
            }

            source.Reset();
            _size.total = source.byteAvailable;

            uint magic = source.ReadUint();
            if (magic != AssetDB.MAGIC_CODE)
            {
                throw new Exception(string.Format("{0} is bad", magic));
            }

            int version = source.ReadInt();
            if (version != VERSION)
            {
                throw new Exception(string.Format("encode version : {0} is bad version", version));
            }

            _db.versionCode = source.ReadLong();

            AssetReadContext ctx = new AssetReadContext();
            read_context(ctx, source);

            IByteReader sheets = ctx.datas;
            // Every sheet is a child block, so a skipped sheet is passed over whole and the next
            // one still lines up.
            while (sheets.byteAvailable > 0)
            {
                IByteReader sheet = sheets.ReadChild(); /* asset sheet */
                AssetType type = (AssetType) sheet.ReadInt();
                if (ok_read(type))
                {
                    // Space is reserved for count entries, but the assets are read until the sheet
                    // block runs out.
                    int count = sheet.ReadInt();
                    _db.Sheet(type).Reserve(count);
                    while (sheet.byteAvailable > 0)
                    {
                        IByteReader child = sheet.ReadChild();
                        // Each asset carries its own type tag. Add uses that tag, not the sheet's
                        // type.
                        AssetType    assetType = (AssetType) child.ReadInt();
                        ctx.ba = child;
                        Asset asset = AssetFactory.Create(assetType);
                        // When the factory returns null, the asset is skipped. Its child block has
                        // already been taken, so the next asset still lines up.
                        if (asset != null)
                        {
                            asset.ReadBytes(ctx);
                            _db.Add(assetType, asset);
                        }
                    }
                }
            }

            _db.bufferSize = _size;
        }
    }
}
