/*
 * Reads a serialised asset database and picks a decoder from the stream header. When the leading
 * uint matches AssetDB.MAGIC_CODE, a version int follows and only AssetDBDecoderV3.VERSION is
 * accepted. Any other header falls through to AssetDBDecoderExpired, the older layout, which
 * resets the reader before reading. An optional AssetType filter passes through to whichever
 * decoder runs, so only those asset types are built.
 */
using System;
using System.Collections.Generic;
using pure.refactor.serialize;

namespace pure.assetdb
{
	public struct AssetDBDecoder
	{
		private readonly AssetDB _db;
		private readonly AssetType[] _types;

		public AssetDBDecoder(AssetDB mgt) : this(mgt, null) { }

		public AssetDBDecoder(AssetDB mgt, AssetType[] types)
		{
			_db = mgt;
			_types = types;
		}

		public void Decode(byte[] buffer)
		{
			Decode(buffer, false);
		}

		/// <summary>
		/// The reader is decompressed only when deflated is false; pass true for a buffer that is
		/// already in its raw form.
		/// </summary>
		public void Decode(byte[] buffer, bool deflated)
		{
			var byteReader = new ByteReader(buffer, 0, buffer.Length);
			if (!deflated) byteReader.Decompress();
			Decode(byteReader);
		}

		public void Decode(IByteReader stream)
		{

			var sign = stream.ReadUint();
			if (sign == AssetDB.MAGIC_CODE)
			{
				var ver = stream.ReadInt();
				if (ver == AssetDBDecoderV3.VERSION)
				{
					var dec = new AssetDBDecoderV3(_db, _types);
					dec.Decode(stream);
					return;
				}
				// A correct magic code with an unknown version is a hard failure, not a fallback
				// to the older decoder.
				throw new Exception(string.Format("Encode Version :{0} is not supported",ver));
			}
			var expired = new AssetDBDecoderExpired(_db, _types);
			expired.Decode(stream);
		}
	}
	
	public struct AssetDBDecoderExpired
	{
		private readonly AssetDB _db;
		private readonly AssetType[] _types;
		private AssetDB.BufferSize _size;

		public AssetDBDecoderExpired(AssetDB mgt, AssetType[] ts)
		{
			_db = mgt;
			_types = ts;
			_size = new AssetDB.BufferSize();
		}

		/// <summary>
		/// A null filter accepts every type.
		/// </summary>
		private bool ok_read(AssetType a)
		{
			if (_types == null) return true;
			for (int i = 0; i < _types.Length; i++)
			{
				if (_types[i] == a) return true;
			}
			return false;
		}

		/// <summary>
		/// The old layout is two child blocks: a string table read until exhausted, then the data
		/// block. The data block opens with the three characters "ver" and an int version, and
		/// versions 3 and above are rejected here.
		/// </summary>
		private void read_context(AssetReadContext ctx, IByteReader source)
		{
			var a = new List<string>();
			var strs = source.ReadChild();
			_size.strings = strs.byteAvailable;
			while (strs.byteAvailable > 0)
			{
				a.Add(strs.ReadString());
			}
			ctx.strings = a;

			ctx.datas = source.ReadChild();
			_size.datas = ctx.datas.byteAvailable;
			ctx.datas.ReadChars("ver".Length);
			var ver = ctx.datas.ReadInt();
			if (ver >= 3) throw new Exception(string.Format("{0} is bad", ver));
		}

		public void Decode(IByteReader source)
		{
			try
			{
				if (_types != null)
					_db.partRead = true;
				// The reader is rewound first, because the caller has already consumed the header
				// uint while checking for the magic code.
				source.Reset();
				_size.total = source.byteAvailable;
				var ctx = new AssetReadContext();
				read_context(ctx, source);
				var dataBytes = ctx.datas;
				_db.versionCode = dataBytes.ReadLong();
				// Each record is its own child block that opens with a type int. A skipped or
				// unknown type still advances past its block because ReadChild has already
				// consumed it.
				while (dataBytes.byteAvailable > 0)
				{
					var childBytes = dataBytes.ReadChild();
					var childType = (AssetType)childBytes.ReadInt();
					var ok = ok_read(childType);
					if (!ok)
					{
						continue;
					}

					ctx.ba = childBytes;
					var asset = AssetFactory.Create(childType);
					if (asset != null)
					{
						asset.ReadBytes(ctx);
						_db.Add(childType, asset);
					}

				}

				// Buffer sizes are published only after a full pass; an exception is logged and
				// swallowed, leaving the db partly filled.
				_db.bufferSize = _size;
			}
			catch (Exception e)
			{
				pure.utils.debug.GlobalLogger.Error(e);
			}
		}
	}
}
