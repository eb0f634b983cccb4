/*
 * Diagram asset kind that exists only as a serializable record. Parsing, loading and destroying
 * all throw NotSupportedException, so Destory throws, as does Read once the file bytes are
 * obtained.
 */
using System;
using System.Collections;
using JetBrains.Annotations;

namespace pure.assetdb
{
    [PublicAPI]
    public sealed class Asset_Diagram: DataAsset
    {
        public override AssetType type => AssetType.Diagram;

        protected override void ParseBytes(byte[] bytes)
        {
            throw new NotSupportedException();
        }

        public override IEnumerator Load()
        {
            throw new NotSupportedException();
        }

        protected override void OnDestroy()
        {
            throw new NotSupportedException();
        }
    }
}
