/*
 * Holds a Unity VideoClip under the RawVideo asset type.
 */
using UnityEngine.Video;

namespace pure.assetdb
{
	public sealed class Asset_RawVideo : UnityAsset<VideoClip>
	{
		public override AssetType type
		{
			get { return AssetType.RawVideo; }
		}
	}
}
