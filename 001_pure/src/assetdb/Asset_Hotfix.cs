/*
 * Hotfix asset kind that keeps only its DataAsset record. Read discards the bytes it reads,
 * Destory does nothing extra, and Load throws NotSupportedException as soon as it is called.
 */
using System.Collections;

namespace pure.assetdb
{
    public sealed class Asset_Hotfix : DataAsset
    {
        public override AssetType type
        {
            get { return AssetType.Hotfix; }
        }
        protected override void ParseBytes(byte[] bytes)
        {

        }
        public override IEnumerator Load()
        {
            throw new System.NotSupportedException();
        }
        protected override void OnDestroy()
        {

        }
    }
}
