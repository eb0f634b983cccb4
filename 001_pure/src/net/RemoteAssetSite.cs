/*
 * Holds remote site settings parsed from a JSON config: the storage service config, the hot load
 * switch, and three URL roots derived from one site address. ParseSkdInfo reads the storage config
 * only once, while ParseConfigInfo reads it on every call and then sets the roots.
 */
using pure.assetdb;
using pure.utils.debug;
using pure.utils.json;

namespace pure.net
{
    /// <summary>
    /// 远程服务器地址信息
    /// </summary>
    public static class RemoteAssetSite
    {
        /// <summary>
        /// The default reads an oss entry and returns null when the node has none; it can be
        /// replaced before parsing.
        /// </summary>
        public static ParseStorgeConfigCallback storageConfigRetriever = (n) =>
	{
		if (n.ContainsKey("oss"))
		{
			return Oss_Setting.TryParse(n["oss"]);
		}

		return null;
	};
	private static IStorageServiceConfig s_storage_config;
	private static bool sdk_parsed = false;

	private const string RESOURCE_KEY = "ResourceURL";
	private const string REMOTE_KEY = "RemoteURL";
	private const string HOT_ASSET = "HotAsset";


	/// <summary>
	/// 网站根目录
	/// </summary>
	public static string SiteRoot
	{
		get;
		private set;
	}

	/// <summary>
	/// 全平台根目录
	/// </summary>
	public static string PlatformRoot
	{
		get;
		private set;
	}

	/// <summary>
	/// 具体某平台资源下载头
	/// </summary>
	public static string ResourceRoot
	{
		get;
		private set;
	}

	public static string UriToFileName(this string uri)
	{
		// Keeps the text after the last slash and drops any query, so a/b.png?v=1 gives b.png.
		int last = uri.LastIndexOf('/');
		if (last != -1)
		{
			int begin = last + 1;
			uri = uri.Substring(begin, uri.Length - begin);
		}

		int queryStart = uri.IndexOf('?');
		if (queryStart > 0)
		{
			uri = uri.Substring(0, queryStart);//过滤掉请求参数
		}

		return uri;
	}


	public static string ObjectName(this string file)
	{
		return "Android".ToLower() + "/res/" + file;
	}


	public static IStorageService GetStorage()
	{
		return s_storage_config == null ? null : s_storage_config.GetService();
	}

	private static void read_service(JsonNode jo)
	{
		s_storage_config = storageConfigRetriever?.Invoke(jo);
	}
	public static void ParseSkdInfo(JsonNode jo)
	{
		if (sdk_parsed)
			return;
		sdk_parsed = true;
		read_service(jo);
	}

	public static void ParseConfigInfo(JsonNode jo)
	{
		read_service(jo);

		if (jo.ContainsKey(HOT_ASSET))
		{
			AssetUtils.isHotloadSupported = ((string)jo[HOT_ASSET]).ToLower() == "true";
		}

		// ResourceURL takes priority over RemoteURL; when neither is present, the roots keep their
		// previous values.
		if (jo.ContainsKey(RESOURCE_KEY))
		{
			SiteRoot = (string)jo[RESOURCE_KEY];
		}
		else if (jo.ContainsKey(REMOTE_KEY))
		{
			SiteRoot = (string)jo[REMOTE_KEY];
		}
		else
		{
			GlobalLogger.Error("ResourceURL lost");
			return;
		}

		// One trailing slash is removed, so root/ gives SiteRoot root, PlatformRoot root/android
		// and ResourceRoot root/android/res.
		if (SiteRoot.EndsWith("/"))
		{
			SiteRoot = SiteRoot.Substring(0, SiteRoot.Length - 1);
		}

		PlatformRoot = SiteRoot + "/" + "Android".ToLower();

		ResourceRoot = PlatformRoot + "/res";
	}
}
}
