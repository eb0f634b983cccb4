/*
 * Holds a Shader and reports it as available whether or not it has been loaded.
 */
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Shader : UnityAsset<Shader>
	{
		public override AssetType type
		{
			get { return AssetType.Shader; }
		}

		public override bool available
		{
			get
			{
				return true;
			}
		}
	}
}
