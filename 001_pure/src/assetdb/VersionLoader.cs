using System.Collections;
using pure.net;
using pure.utils.task;

namespace pure.assetdb
{
	/// <summary>
	/// Downloads version.ver from the remote resource root as a coroutine task and parses it into
	/// VersionData. Storage is attached only when RemoteAssetSite provides one.
	/// </summary>
	public class VersionLoader : ICoTask
	{
		private VersionData _version;
		public float progress { get; private set; }
		public bool isDone { get; private set; }
		public bool error { get; private set; }
		public string errmsg { get; private set; }
		public VersionData version { get { return _version; } }
		public IEnumerator Load()
		{
			var req = new Req_Bytes
			{
				url = RemoteAssetSite.ResourceRoot + "/version.ver",
			};
			var storage = RemoteAssetSite.GetStorage();
			if(storage != null)
			{
				storage.SetName(RemoteAssetSite.ObjectName("version.ver"));
			}
			req.storage = storage;
			AssetDB.loader.Load(req, true);
			while (!req.isDone)
			{
				var total = req.totalValue;
				// When the total size is unknown, 100 stands in for it: with current 30 and total
				// 0, progress reads 0.3.
				if (total <= 0) total = 100;
				progress = req.currentValue / total;
				yield return null;
			}

			// isDone is set before the error check, so callers must read error as well as isDone.
			isDone = true;
			if (req.error)
			{
				error = true;
				errmsg = "url " + req.url + " is Invalid";
				yield break;
			}

			_version = new VersionData();
			_version.Read(req.asset);
		}
	}
}
