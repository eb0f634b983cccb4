/*
 * Holds the state shared by all assets during one AssetDB write or read. When writing, that is the
 * string pool and the current sheet writer. When reading, it is the string table, the current
 * asset's reader and the data block.
 */
using System.Collections.Generic;
using pure.database;
using pure.refactor.serialize;

namespace pure.assetdb
{
    public class AssetWriteContext
    {
        public ValuePool<string> stringPool;
        public ByteWriter        sheet;
    }

    public class AssetReadContext
    {
        public List<string> strings;
        public IByteReader  ba;
        public IByteReader  datas;
    }
}
