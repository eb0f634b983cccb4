/*
 * Describes a video file that can be played from disk, either shipped in streaming assets or
 * downloaded into the persistent cache. URL resolves a resource path to a playable location
 * through the Video sheet of the global database. play_url chooses and caches that location by
 * storage kind, copying shipped files out of streaming assets when needed. ReadBytes and
 * WriteBytes must keep the same field order.
 */
using System;
using System.IO;
using pure.utils.mathTools;

namespace pure.assetdb
{
	public sealed class Asset_Video : Asset, IFileAsset
	{
		private string _playuri;

		/// <summary>
		/// Empty input and http or https addresses are returned unchanged. Other paths lose
		/// "Assets/Res/" and are lowercased to form the id, so "Assets/Res/Video/Intro.mp4" is
		/// looked up as "video/intro.mp4", and a miss throws.
		/// </summary>
		public static string URL(string file)
		{
			if (string.IsNullOrEmpty(file)) return file;
			if (file.StartsWith("http:") || file.StartsWith("https:")) return file;
			var spt = file.Replace("Assets/Res/", "").ToLower();
			var raw = AssetDB.instance.Sheet(AssetType.Video).SelectOne<Asset_Video>(spt);
			if (raw == null) throw new Exception(file + " lost");
			return raw.play_url();
		}

		public override void Destory()
		{
		}

		public override AssetType type
		{
			get { return AssetType.Video; }
		}

		public override bool available
		{
			get { return true; }
		}

		public long version { get; set; }
		public long fileSize { get; set; }
		public AssetStorge storge { get; set; }
		public HashCode hashCode { get; set; }

		public string filePath
		{
			get { return file; }
		}

		public string fullUrl
		{
			get { return storge == AssetStorge.Persist ? pure.utils.fileTools.FileTools.wwwPersistentCachePath + "/" + file : pure.utils.fileTools.FileTools.wwwStreamingAssetsPath + "/" + file; }
		}

		private string play_url()
		{
			if (!string.IsNullOrEmpty(_playuri)) return _playuri;
			var streamingRoot = pure.utils.fileTools.FileTools.streamAssetAssetsPath;
			var persistentRoot = pure.utils.fileTools.FileTools.persistentCachePath;
			// Downloaded files live in the persistent cache under the file name with the hash
			// appended.
			if (storge != AssetStorge.Stream)
			{
				_playuri = string.Format("{0}/{1}.{2}", persistentRoot, file, hashCode);
				return _playuri;
			}

			var loc = persistentRoot + "/" + file;
			if (File.Exists(loc))
			{
				_playuri = loc;
				return _playuri;
			}

			// A shipped file is copied out of streaming assets once. Later calls find the copy
			// through the cached path or File.Exists.
			if (pure.cpp.CppFileTools.CopyStreamToPersistent(streamingRoot, persistentRoot, file))
			{
				_playuri = loc;
				return _playuri;
			}

			// A failed copy returns empty and caches nothing, so the next call tries again.
			return string.Empty;
		}

		public override void ReadBytes(AssetReadContext ctx)
		{
			version = ctx.ba.ReadLong();
			hashCode = ctx.ba.ReadHash();
			fileSize = ctx.ba.ReadLong();
			storge = (AssetStorge)ctx.ba.ReadInt();
			file = pure.refactor.serialize.ByteArrayTools.ReadString(ctx.ba, ctx.strings);
		}

		public override void WriteBytes(AssetWriteContext ctx)
		{
			using (var byteWriter = new pure.refactor.serialize.ByteWriter())
			{
				byteWriter.WriteInt((int)type);
				byteWriter.WriteLong(version);
				byteWriter.WriteHash(hashCode);
				byteWriter.WriteLong(fileSize);
				byteWriter.WriteInt((int)storge);
				pure.refactor.serialize.ByteArrayTools.WriteString(byteWriter, file, ctx.stringPool);
				ctx.sheet.WriteChild(byteWriter);
			}
		}
	}
}
