/*
 * Holds a Unity Mesh, listed under the Fbx asset type.
 */
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Model : UnityAsset<Mesh>
	{
		public override AssetType type
		{
			get { return AssetType.Fbx; }
		}
	}
}
