/*
 * Finds a state-machine controller by name. It asks each Asset_Machine in the Machine sheet in
 * turn and returns the first non-null result. Names that contain a dot are first reduced with
 * FileTools.GetFileName.
 */
using pure.database;
using pure.stateMachine.machine;
using pure.utils.fileTools;

namespace pure.assetdb
{
    public static class MachineFileUtils
    {
        public static bool Contains(string name)
        {
            return TryGet(name, out var _);
        }

        public static bool TryGet(string name, out CpxController ctrl)
        {
            return tryfind_assetdbase(name, out ctrl);
        }

        private static bool tryfind_assetdbase(string name, out CpxController ctrl)
        {
            ctrl = null;
            // A null or empty name returns false with ctrl null.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (name.IndexOf(".", System.StringComparison.Ordinal) != -1)
            {
                name = FileTools.GetFileName(name);
            }

            foreach (Asset a in AssetDB.instance.Sheet(AssetType.Machine))
            {
                // Entries that are not Asset_Machine are skipped.
                if (a is Asset_Machine am)
                {
                    if ((ctrl = am.GetData(name)) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
