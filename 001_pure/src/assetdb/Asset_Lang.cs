/*
 * Loads a language table as bytes and hands it to XLang under the language key set by the owner.
 */
using System.Collections;
using pure.lang;
using pure.net;

namespace pure.assetdb
{
	public sealed class Asset_Lang : DataAsset
	{
		private const string ROOT = "Assets/Res/Lang/";
		/// <summary>
		/// For example, "Assets/Res/Lang/CN/Main.bytes" becomes "lang/cn/main.bytes".
		/// </summary>
		public static string FileToID(string raw)
		{
			return string.Format("lang/{0}", raw.Replace(ROOT, "")).ToLower();
		}

		public string lang { private get; set; }

		protected override void ParseBytes(byte[] bytes)
		{
			if (bytes != null)
			{
				XLang.Parse(lang, bytes);
				error = false;
			}
			else
			{
				error = true;
			}
		}

		/// <summary>
		/// Unlike the Lua, Machine and Tree assets, the fetched bytes are parsed as they are, with
		/// no unzip step.
		/// </summary>
		public override IEnumerator Load()
		{
			var req = Req_Bytes.From(this);
			req = AssetDB.loader.Load(req, true);
			while (!req.isDone)
				yield return null;
			if (req.error)
			{
				error = true;
				yield break;
			}
			isDone = true;
			ParseBytes(req.asset);
		}

		protected override void OnDestroy()
		{
		}

		public override AssetType type
		{
			get { return AssetType.Lang; }
		}
	}
}
