/*
 * Describes a scene whose availability follows its asset bundle. Destory does nothing.
 */
using pure.refactor.serialize;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace pure.assetdb
{
	public sealed class Asset_Scene : AddressAsset
	{
		public override AssetType type
		{
			get { return AssetType.Scene; }
		}

		public override bool available
		{
			get { return GetBundleData().available; }
		}

		public override void Destory()
		{
		}

		public Asset_Bundle GetBundle() { return GetBundleData(); }
	}
}
