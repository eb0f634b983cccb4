/*
 * Holds a Unity Material under the Material asset type.
 */
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Material : UnityAsset<Material>
	{
		public override AssetType type
		{
			get { return AssetType.Material; }
		}
	}
}
