/*
 * Downloads a bundle with UnityWebRequestAssetBundle from the resource root and hands it to the
 * request's OnComplete; a failed request sets error and logs, and makes no other callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using pure.assetdb;

namespace pure.net
{
	public class Web_BundleLoader : ILoadRunner,System.IDisposable
	{
		private Req_AssetBundle _req;

		public bool error
		{
			get;private set;
		}
		public bool fatal { get { return true; } }

		public long byteLoaded
		{
			get;private set;
		}
		public long byteTotal
		{
			get;
		}

		public Web_BundleLoader(Req_AssetBundle ab)
		{
			_req = ab;
			byteTotal = ab.source.fileSize;
		}

		public void Dispose()
		{
		}

		public IEnumerator Start()
		{
			Asset_Bundle asset = _req.source;
			// The name is file.hashCode under ResourceRoot, so RemoteAssetSite must be configured
			// before this runs.
			string uri = $"{RemoteAssetSite.ResourceRoot}/{asset.file}.{asset.hashCode}";
			using (UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(uri))
			{
				www.SetRequestHeader("Accept-Encoding", "gzip, deflate");
				UnityWebRequestAsyncOperation o = www.SendWebRequest();
				while (!o.isDone)
				{
					// Progress is the request's fraction scaled by the asset's fileSize.
					byteLoaded = (long)(byteTotal * o.progress);
					yield return null;
				}

				if (www.result != UnityWebRequest.Result.Success)
				{
					error = true;
					Debug.LogError(string.Format("load {0} fail, err:{1}, result: {2}", uri, www.error, www.result));
					yield break;
				}

				AssetBundle context = DownloadHandlerAssetBundle.GetContent(www);
				_req.OnComplete(context);
			}
		}
	}
}
