/*
 * Holds a Unity SpriteAtlas under the SpriteAtlas asset type.
 */
using UnityEngine.U2D;


namespace pure.assetdb
{
	public sealed class Asset_SpriteAltas : UnityAsset<SpriteAtlas>
	{
		public override AssetType type
		{
			get { return AssetType.SpriteAtlas; }
		}
	}
}
