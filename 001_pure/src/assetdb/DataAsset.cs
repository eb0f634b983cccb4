/*
 * Base for assets whose content is a file read into bytes. It holds the file's version, size, hash
 * and storage kind, and serializes them in a fixed order with a hook for subclass extras. Its
 * synchronous Read fetches the bytes through the native file tools and hands them to ParseBytes.
 * Subclasses supply the async Load, the parsing and the teardown. available is true only after a
 * read or load finished without error.
 */
using System;
using System.Collections;
using pure.cpp;
using pure.database;
using pure.refactor.serialize;
using pure.utils.debug;
using pure.utils.mathTools;

namespace pure.assetdb
{
    public abstract class DataAsset : Asset, IFileAsset
    {
        public long version { get; set; }

        public long fileSize { get; set; }

        public AssetStorge storge { get; set; }

        public HashCode hashCode { get; set; }
        public string filePath => file;
        public bool isDone { get; protected set; }
        public bool error { get; protected set; }

        public sealed override bool available => isDone && !error;

        public CppFileReadMode readMode => CppFileReadMode.Decompress;

        protected abstract void ParseBytes(byte[] bytes);

        public abstract IEnumerator Load();

        public string Location()
        {
            return GetRootDirectory(storge);
        }

        /// <summary>
        /// isDone is set even when reading fails, so callers must check error or available. A
        /// failed read skips ParseBytes.
        /// </summary>
        public void Read()
        {
            this.read_asset();

            isDone = true;
        }

        private void read_asset()
        {
            var root = GetRootDirectory(storge);
            if (!read_out(root, out var ba))
            {
                GlobalLogger.Error($"read error:{storge}; {root}; {filePath}");
                error = true;

                return;
            }

            ParseBytes(ba);
        }

        /// <summary>
        /// Stream files are read relative to the streaming root. Persisted files use the name with
        /// the hash appended: root "cache" and file "cfg/a" give "cache/cfg/a.&lt;hash&gt;". Any
        /// other storage kind, such as Remote, throws here.
        /// </summary>
        private bool read_out(string root, out byte[] ba)
        {
            var mode = readMode;

            if (storge == AssetStorge.Stream)
                return CppFileTools.ReadAsset(root, filePath, mode, out ba);

            if (storge == AssetStorge.Persist)
            {
                var path = filePath;

                if (storge == AssetStorge.Persist)
                {
                    path = $"{path}.{hashCode}";
                    path = root.EndsWith("/") ? (root + path) : root + "/" + path;
                }

                return CppFileTools.ReadFile(path, mode, out ba);
            }

            throw new Exception($"{storge} is not support");
        }

        protected virtual void ReadExtra(AssetReadContext ctx)
        {
            // Nothing
        }

        protected virtual void OnRead()
        {
            // Nothing
        }

        /// <summary>
        /// The common fields are read in the order WriteBytes writes them after the type int.
        /// ReadExtra must consume exactly what WriteExtra wrote, and OnRead runs after both.
        /// </summary>
        public sealed override void ReadBytes(AssetReadContext ctx)
        {
            version = ctx.ba.ReadLong();
            hashCode = ctx.ba.ReadHash();
            fileSize = ctx.ba.ReadLong();
            storge = (AssetStorge)ctx.ba.ReadInt();
            file = ByteArrayTools.ReadString(ctx.ba, ctx.strings);
            ReadExtra(ctx);
            OnRead();
        }

        public sealed override void WriteBytes(AssetWriteContext ctx)
        {
            // An empty hash is only logged; the record is still written.
            if (hashCode.Empty())
            {
                GlobalLogger.Error($"{filePath} hash code is null");
            }

            using (var sheet = new ByteWriter())
            {
                sheet.WriteInt((int)type);
                sheet.WriteLong(version);
                sheet.WriteHash(hashCode);
                sheet.WriteLong(fileSize);
                sheet.WriteInt((int)storge);
                ByteArrayTools.WriteString(sheet, file, ctx.stringPool);
                
                WriteExtra(sheet, ctx.stringPool);

                ctx.sheet.WriteChild(sheet);
            }
        }

        /// <summary>
        /// Resets both flags so a later Read or Load starts from unavailable, then lets the
        /// subclass free its data.
        /// </summary>
        public sealed override void Destory()
        {
            isDone = false;
            error = false;

            OnDestroy();
        }

        protected virtual void WriteExtra(ByteWriter ba, ValuePool<string> stringPool)
        {
            // Nothing
        }

        protected abstract void OnDestroy();
    }
}
