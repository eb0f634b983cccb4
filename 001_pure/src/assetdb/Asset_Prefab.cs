/*
 * Holds a prefab GameObject that is kept alive while GameObjectPool still holds it.
 */
using System;
using pure.utils.memory;
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Prefab : UnityAsset<GameObject>
	{
		public override AssetType type
		{
			get { return AssetType.Prefab; }
		}

		protected override bool shouldKeepAlive {
			get
			{
				// Unity's implicit bool check makes a destroyed native object count as missing.
				// Only objects named "CommonSpace3D_0" get the keep decision logged.
				var b = nativeAsset && GameObjectPool.Contains(nativeAsset);
				if(nativeAsset && nativeAsset.name == "CommonSpace3D_0") Debug.Log(string.Format("{0} keep : {1}",nativeAsset.name,b));
				return b;
			}
		}
	}
}
