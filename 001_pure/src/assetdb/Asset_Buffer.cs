/*
 * Data asset whose payload is kept as a raw byte array. The array is filled either by the
 * synchronous Read path through ParseBytes or by the Load coroutine through the shared loader. It
 * serializes one extra int, the buffer kind, after the common DataAsset fields.
 */
using System.Collections;
using pure.database;
using pure.net;
using pure.refactor.serialize;

namespace pure.assetdb
{
    public sealed class Asset_Buffer : DataAsset
    {
        public enum BufferType
        {
            ProtoVer
        }

        public override AssetType type => AssetType.Buffer;

        public BufferType bufferType;

        public byte[] buffer { get; private set; }

        protected override void ParseBytes(byte[] bytes)
        {
            buffer = bytes;
        }

        /// <summary>
        /// Coroutine that polls the request once per frame. On error it sets error and leaves
        /// isDone false. On success it sets isDone, then assigns buffer from the request.
        /// </summary>
        public override IEnumerator Load()
        {
            var req = Req_Bytes.From(this);
            req = AssetDB.loader.Load(req, true);

            while (!req.isDone)
            {
                yield return null;
            }

            if (req.error)
            {
                error = true;
                yield break;
            }

            isDone = true;
            buffer = req.asset;
        }

        protected override void ReadExtra(AssetReadContext ctx)
        {
            bufferType = (BufferType)ctx.ba.ReadInt();
        }

        protected override void WriteExtra(ByteWriter ba, ValuePool<string> stringPool)
        {
            ba.WriteInt((int)bufferType);
        }

        protected override void OnDestroy()
        {
            buffer = null;
        }
    }
}
