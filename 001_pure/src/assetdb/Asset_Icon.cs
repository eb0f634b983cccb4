/*
 * Holds an icon entry that points by file at either a video asset or a sprite asset in the same
 * database. Availability is delegated to that target, and the lookup is cached until Destory
 * clears it. ReadBytes and WriteBytes must keep the same field order.
 */
using pure.refactor.serialize;
using UnityEngine;

namespace pure.assetdb
{
	public class Asset_Icon : Asset
	{
		public const string ROOT = "Assets/Res/Icon/";
		public IconType iconType;
		public string key;
		public float width;
		public float height;

		private Asset _asset;

		public override bool available {
			get {
				Asset d = get_asset();
				return d != null && d.available;
			}
		}

		public override string id {
			get { return key; }
		}

		public override AssetType type {
			get { return AssetType.Icon; }
		}

		private Asset get_asset()
		{
			// Uses the Video sheet when iconType is Movie and the Sprite sheet otherwise. A null
			// result is not cached, so the lookup is retried on the next call.
			return _asset ?? (_asset = db.SelectOne(iconType == IconType.Movie ? AssetType.Video : AssetType.Sprite, file));
		}

		public override void Destory()
		{
			_asset = null;
		}

		public sealed override void ReadBytes(AssetReadContext ctx)
		{
			key = ByteArrayTools.ReadString(ctx.ba, ctx.strings);
			file = ByteArrayTools.ReadString(ctx.ba, ctx.strings);
			iconType = (IconType)(int)ctx.ba.ReadByte();
			width = ctx.ba.ReadFloat();
			height = ctx.ba.ReadFloat();
		}

		/// <summary>
		/// The leading type int is not read back by ReadBytes, because the decoder reads it to
		/// choose the asset class before calling ReadBytes.
		/// </summary>
		public sealed override void WriteBytes(AssetWriteContext ctx)
		{
			using (var byteWriter = new ByteWriter())
			{
				byteWriter.WriteInt((int)type);
				ByteArrayTools.WriteString(byteWriter, key, ctx.stringPool);
				ByteArrayTools.WriteString(byteWriter, file, ctx.stringPool);
				byteWriter.WriteByte((byte)iconType);
				byteWriter.WriteFloat(width);
				byteWriter.WriteFloat(height);
				ctx.sheet.WriteChild(byteWriter);
			}
		}
	}
}
