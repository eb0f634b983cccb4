/*
 * Builds a report of asset bundles and their dependencies, one indented line per dependency, when
 * the static policy allows it. The report goes to the Unity console, to a file under the hotfix
 * cache root, or to both, depending on policy.
 */
using System.Collections.Generic;
using System.Text;
using pure.utils.fileTools;
using UnityEngine;

namespace pure.assetdb
{
    public static class AssetLoadLog
    {
        public static AssetLogPolicy policy;
        private const AssetLogPolicy LOG_OUTPUT = AssetLogPolicy.OutputFile | AssetLogPolicy.OutputLog;

        public static bool IsSupport(AssetLogPolicy scope)
        {
            // Both an output bit and the scope bit must be set in policy. For example, OutputLog
            // plus the scope logs to the console, while the scope alone logs nothing.
            return (policy & LOG_OUTPUT) != 0 && (policy & scope) != 0;
        }

        public static void Log(string msg, IEnumerable<Asset_Bundle> bc, AssetLogPolicy scope)
        {
            if (!IsSupport(scope))
            {
                return;
            }

            StringBuilder b = new StringBuilder();
            b.AppendLine(msg);
            foreach (var c in bc)
            {
                b.AppendLine(string.Format("{0}: storage:{1}, size:{2}, bundle:{3}", c.file, c.storge,
                    FileTools.FileSize(c.fileSize), c.nativeBundle));
                foreach (var depend in c.dependencies)
                {
                    b.Append("    |----");
                    b.AppendLine(depend);
                }
            }

            if ((policy & AssetLogPolicy.OutputLog) != 0)
            {
                Debug.Log(b.ToString());
            }

            if ((policy & AssetLogPolicy.OutputFile) != 0)
            {
                // The message text is also used as the file name, so each distinct message writes
                // its own file and a repeated message overwrites it.
                FileTools.WriteFile(HotfixDll.cacheRoot + "/" + msg + ".loadLog", b.ToString());
            }
        }
    }
}
