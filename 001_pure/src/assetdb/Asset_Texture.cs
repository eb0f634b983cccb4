/*
 * Holds a Unity Texture under the Texture asset type.
 */
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Texture : UnityAsset<Texture>
	{
		public override AssetType type {
			get { return AssetType.Texture; }
		}
	}
}
