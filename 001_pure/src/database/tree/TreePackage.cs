/*
 * Holds the named trees of one tree asset. A subclass's Parse reads the buffer into the base's
 * string table and name map, and callers look trees up through TryGet, Contains and GetTrees.
 * TreePackageExpired reads every tree during Parse. TreePackageV1 reads only an index and needs
 * SetPackBuffer before TryGet can build a tree, which it then caches under a lock.
 */
using System.Collections.Generic;
using pure.assetdb;
using pure.refactor.serialize;

namespace pure.database.tree
{
    // Trees of one Asset_Tree file by name. Both formats start with the string table block.
    public abstract class TreePackage
    {
        protected readonly Asset_Tree asset;
        protected readonly List<string> stringPool = new List<string>();
        protected readonly Dictionary<string, TreeCore> trees = new Dictionary<string, TreeCore>();

        protected TreePackage(Asset_Tree owner)
        {
            asset = owner;
        }

        public abstract TreePackage Parse(byte[] buffer);

        protected void ReadStrings(IByteReader reader)
        {
            var strings = reader.ReadChild();
            while (strings.byteAvailable > 0)
            {
                stringPool.Add(strings.ReadString());
            }
        }

        /// <summary>
        /// Numbering restarts at 0 for each tree, so treeIndex is unique only within one tree.
        /// </summary>
        protected static TreeCore ReadTree(IByteReader bytes, IList<string> pool)
        {
            var index = 0;
            return Bin2Tree.ReadNode(bytes, pool, ref index);
        }

        /// <summary>
        /// The base version ignores the buffer; packages that read all trees in Parse need none.
        /// </summary>
        public virtual void SetPackBuffer(byte[] buffer)
        {
        }

        public virtual bool TryGet(string name, out TreeCore tree)
        {
            return trees.TryGetValue(name, out tree);
        }

        public virtual bool Contains(string name)
        {
            return trees.ContainsKey(name);
        }

        public virtual IEnumerable<TreeCore> GetTrees()
        {
            return trees.Values;
        }
    }

    // Old single file: string table, then a block of (name, tree block) entries.
    public sealed class TreePackageExpired : TreePackage
    {
        public TreePackageExpired(Asset_Tree owner) : base(owner)
        {
        }

        public override TreePackage Parse(byte[] buffer)
        {
            IByteReader reader = new ByteReader(buffer);
            ReadStrings(reader);
            var list = reader.ReadChild();
            while (list.byteAvailable > 0)
            {
                var name = ByteArrayTools.ReadString(list, stringPool);
                // A name that appears twice keeps the later tree.
                trees[name] = ReadTree(list.ReadChild(), stringPool);
            }
            return this;
        }
    }

    // uint sign, int 1, string table, then a block of (name, offset, length) entries into the
    // "_packed" file. A tree is read from the pack on first lookup.
    public sealed class TreePackageV1 : TreePackage
    {
        private readonly Dictionary<string, KeyValuePair<int, int>> _index = new Dictionary<string, KeyValuePair<int, int>>();
        private byte[] _pack;

        public TreePackageV1(Asset_Tree owner) : base(owner)
        {
        }

        public override TreePackage Parse(byte[] buffer)
        {
            IByteReader reader = new ByteReader(buffer);
            // The sign and version are read only to move past them; their values are not checked.
            reader.ReadUint();
            reader.ReadInt();
            ReadStrings(reader);
            var list = reader.ReadChild();
            while (list.byteAvailable > 0)
            {
                var name = ByteArrayTools.ReadString(list, stringPool);
                // Key is the offset and Value the length within the pack. C# evaluates arguments
                // left to right, so the offset is read first.
                _index[name] = new KeyValuePair<int, int>(list.ReadInt(), list.ReadInt());
            }
            return this;
        }

        public override void SetPackBuffer(byte[] buffer)
        {
            _pack = buffer;
        }

        public override bool TryGet(string name, out TreeCore tree)
        {
            // The lock makes two first lookups of one name run one after the other; otherwise both
            // could read the tree and the second Add would throw on the duplicate key.
            lock (trees)
            {
                if (trees.TryGetValue(name, out tree)) return true;
                // Before SetPackBuffer, or for an unindexed name, the result is false and tree is
                // null.
                if (_pack == null || !_index.TryGetValue(name, out var at)) return false;
                tree = ReadTree(new ByteReader(_pack, at.Key, at.Value), stringPool);
                trees.Add(name, tree);
                return true;
            }
        }

        public override bool Contains(string name)
        {
            // Answers from the index, so the result is true even for trees not yet read or when no
            // pack is set.
            return _index.ContainsKey(name);
        }

        public override IEnumerable<TreeCore> GetTrees()
        {
            foreach (var name in _index.Keys)
            {
                // Enumerating reads and caches every indexed tree; with no pack set it yields
                // nothing.
                if (TryGet(name, out var tree)) yield return tree;
            }
        }
    }
}
