/*
 * Base for assets addressed inside a bundle. It records the owning bundle's name and a hash guid,
 * resolves the Asset_Bundle record lazily from the database, and serializes these fields.
 * Subclasses reach the loaded Unity bundle through GetNativeBundle. FindRelativeBundleData hands
 * that bundle and its dependencies to a collection so they can be loaded together.
 */
using pure.refactor.serialize;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.assetdb
{
    public abstract class AddressAsset : Asset
    {
        public string bundleName;

        public HashCode guid;

        private Asset_Bundle _bundle;

        #region Fetch Data

        public Asset_Bundle GetBundleData()
        {
            // The lookup is cached only once it succeeds. A null result or a missing db is retried
            // on the next call.
            if (_bundle == null && db != null)
            {
                _bundle = db.SelectOne<Asset_Bundle>(AssetType.Bundle, bundleName);
            }

            return _bundle;
        }

        protected AssetBundle GetNativeBundle()
        {
            return GetBundleData()?.nativeBundle;
        }

        public void FindRelativeBundleData(System.Collections.Generic.ICollection<Asset_Bundle> to)
        {
            var ab = GetBundleData();

            ab?.FindRelatedBundleData(to);
        }

        #endregion

        /// <summary>
        /// After the leading type int that WriteBytes puts first, the order must match WriteBytes:
        /// file, bundleName, then guid.
        /// </summary>
        public sealed override void ReadBytes(AssetReadContext ctx)
        {
            @file = ByteArrayTools.ReadString(ctx.ba, ctx.strings);
            bundleName = ByteArrayTools.ReadString(ctx.ba, ctx.strings);
            guid = ctx.ba.ReadHash();
        }

        public sealed override void WriteBytes(AssetWriteContext ctx)
        {
            using (var bw = new ByteWriter())
            {
                bw.WriteInt((int)type);
                ByteArrayTools.WriteString(bw, @file, ctx.stringPool);
                ByteArrayTools.WriteString(bw, bundleName, ctx.stringPool);
                bw.WriteHash(guid);
                ctx.sheet.WriteChild(bw);
            }
        }

        internal override bool GetGuid(out HashCode c)
        {
            c = guid;

            return true;
        }
    }
}
