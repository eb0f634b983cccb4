using UnityEngine;

namespace pure.assetdb
{
	/// <summary>
	/// Any ScriptableObject asset, held under the generic UnityAsset type.
	/// </summary>
	public sealed class Asset_UnityAsset : UnityAsset<ScriptableObject>
	{
		public override AssetType type {
			get { return AssetType.UnityAsset; }
		}
	}
}
