/*
 * Holds a Unity Sprite under the Sprite asset type.
 */
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Sprite : UnityAsset<Sprite>
	{
		public override AssetType type { get { return AssetType.Sprite; } }
	}
}
