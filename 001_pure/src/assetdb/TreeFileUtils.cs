/*
 * Finds a tree by name across every Asset_Tree in the Tree sheet and returns the first one whose
 * type is T. Contains asks for TreeCore, so any tree found under the name counts.
 */
using pure.utils.fileTools;
using pure.database;
using System;
using pure.database.tree;


namespace pure.assetdb
{
    public static class TreeFileUtils
    {
        public static bool Contains(string name)
        {
            return TryGet<TreeCore>(name, out var _);
        }

        public static bool TryGet<T>(string name, out T tree) where T : TreeCore
        {
            return try_assetdb(name, out tree);
        }

        private static bool try_assetdb<T>(string name, out T tree) where T : TreeCore
        {
            // A null name throws here, because IndexOf is called on it. Names with a dot are
            // reduced with FileTools.GetFileName.
            if (name.IndexOf(".", StringComparison.Ordinal) != -1)
            {
                name = FileTools.GetFileName(name);
            }

            foreach (Asset a in AssetDB.instance.Sheet(AssetType.Tree))
            {
                // The direct cast requires every entry in the Tree sheet to be an Asset_Tree; any
                // other entry throws InvalidCastException.
                if (((Asset_Tree) a).TryGetTree(name, out TreeCore found))
                {
                    // A tree found under the name but of another type does not stop the search,
                    // and later assets are still tried.
                    if (found is T target)
                    {
                        tree = target;
                        return true;
                    }
                }
            }

            tree = default;
            return false;
        }
    }
}
