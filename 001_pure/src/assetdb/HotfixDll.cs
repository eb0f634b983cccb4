/*
 * Holds cache file paths for hot-update bookkeeping under the persistent cache, and the list of
 * loaded hotfix assemblies. TryGet scans that list by simple assembly name.
 */
using System.Collections.Generic;
using System.Reflection;
using pure.utils.fileTools;
using pure.utils.json;
using pure.utils.mathTools;

namespace pure.assetdb
{
	public static class HotfixDll
	{
		public const string BUNDLE_FILE_JSON = "bundlejo.json";
		public const string BUNDLE_FILE_BIN = "bundle.ver";
		public const string HOTFIX = "hotfix";
		public const string METADATA = "metadata";
		public static readonly string cacheRoot = FileTools.persistentCachePath;
		public static readonly string asmVersionFile = cacheRoot + "/assembly_version.ver";
		public static readonly string asmRecordFile = cacheRoot + "/assembly_record.ver";
		/// <summary>
		/// These paths are fixed when the class initialises, so they follow persistentCachePath as
		/// it stood at that moment.
		/// </summary>
		public static readonly string currentVersionFile = cacheRoot + "/version.ver";
		public static readonly string currentBundleFile = cacheRoot + "/bundle.ver";
		

		public static readonly HashSet<string> hotMetaUploaded = new HashSet<string>();
        public static readonly List<Assembly> hotAssemblies = new List<Assembly>();

		/// <summary>
		/// Compares only the simple name, not version or culture; the first match in list order
		/// wins.
		/// </summary>
		public static bool TryGet(string n, out Assembly a)
		{
			if (hotAssemblies != null)
				foreach (var v in hotAssemblies)
				{
					if (v.GetName().Name == n)
					{
						a = v;
						return true;
					}
				}
			a = null;
			return false;
		}
	}
}
