/*
 * Serves Lua source from a packed archive through an index asset. Load fetches the index, unzips
 * it and parses it into a mask, the pack file name and a table of pages keyed by a hash of the
 * module name. It then fetches the pack asset named in the index into memory. LoadLua hashes a
 * module key, finds its page and reads that block from the pack file on disk. The block is read
 * through native code, decompressed and unmasked with the stored mask, and its chunk is left on
 * the Lua stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using XLua;
using pure.cpp;
using pure.net;
using pure.refactor.serialize;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Lua : DataAsset
	{
		private string _packfile;
        private int _mask;
        private string _bunker;
        /// <summary>
        /// Maps the hash of a module key to where its page sits in the pack: offset, stored size
        /// and unpacked size.
        /// </summary>
        private readonly Dictionary<int, FilePage> _pages = new Dictionary<int, FilePage>();
        private byte[] _packetBuffer;

		public override AssetType type
		{
			get { return AssetType.Lua; }
		}

		/// <summary>
		/// Picks "meta32.bytes" or "meta64.bytes" by the bitness of the operating system.
		/// </summary>
		public static string metaFile
		{
			get
			{
				if (!Environment.Is64BitOperatingSystem)
				{
					return "meta32.bytes";
				}

				return "meta64.bytes";
			}
		}

		/// <summary>
		/// The index starts with the int mask, followed by one child block that holds the pack file
		/// name and then repeating groups of four ints: hash, offset, size and full size. A
		/// repeated hash makes Dictionary.Add throw.
		/// </summary>
		protected override void ParseBytes(byte[] bytes)
		{
			_pages.Clear();
			var reader = new ByteReader(bytes);
			_mask = reader.ReadInt();
			var strRaw = reader.ReadChild();
			_packfile = strRaw.ReadString();
			while (strRaw.byteAvailable > 0)
			{
				var hash_value = strRaw.ReadInt();
				var offset = strRaw.ReadInt();
				var size = strRaw.ReadInt();
				var fullsize = strRaw.ReadInt();
				FilePage page = new FilePage
				{
					offset = offset,
					size = size,
					fullsize = fullsize,
				};
				_pages.Add(hash_value, page);
			}
			var luaSheet = db.Sheet(AssetType.Lua);
			var packAsset = luaSheet.SelectOne<Asset_Lua>(_packfile);
			// The on-disk name combines the pack file name and the pack asset's hash, for example
			// "lua.pack" and hash H give "lua.pack.H". The pack must be listed in the Lua sheet,
			// or packAsset is null here.
			_bunker = string.Format("{0}.{1}",_packfile,packAsset.hashCode);
		}

		public override IEnumerator Load()
		{
			var req = Req_Bytes.From(this);
			req = AssetDB.loader.Load(req, true);
			while (!req.isDone)
				yield return null;
			if (req.error)
			{
				error = true;
				yield break;
			}

			// Parsing must come before the pack lookup below, because _packfile is only known once
			// the index has been read.
			var bs = ByteArrayTools.UnZip(req.asset);
			ParseBytes(bs);
            
			var luaSheet = db.Sheet(AssetType.Lua);
			var packAsset = luaSheet.SelectOne<Asset_Lua>(_packfile);
			req = Req_Bytes.From(packAsset);
			req = AssetDB.loader.Load(req, true);
			while (!req.isDone)
				yield return null;
			if (req.error)
			{
				error = true;
				yield break;
			}

			_packetBuffer = req.asset;
		}

        /// <summary>
        /// Returns -1 when the key's hash has no page, so the caller can tell a missing module from
        /// a load error.
        /// </summary>
        public int LoadLua(IntPtr L, string key)
        {
            int hashcode = GUID.GetHashCode(key);
            if (!_pages.TryGetValue(hashcode, out var page))
            {
                return -1;
            }

            return read_lua(L, key, page);
        }

		protected override void OnDestroy()
		{
			_pages.Clear();
		}

        /// <summary>
        /// Reads a page from the in-memory pack buffer, so Load must have finished first.
        /// </summary>
        private unsafe int web_read_lua(IntPtr L, string key, FilePage page)
        {
            var info = new CppFileTools.PageInfo()
            {
                size = page.size,
                offset = page.offset,
                mode = CppFileReadMode.Decompress | CppFileReadMode.Exor,
                mask = _mask,
            };

            using (CppBufferGuard g = new CppBufferGuard())
            {
                if (_packetBuffer == null)
                {
                    throw new Exception("pack file buffer is nil");
                }
                var rs = CppFileTools.ReadMemoryPage(_packetBuffer, info, ref g.result);
                if (rs != 0)
                {
                    throw new Exception(string.Format("{0} -- read [{1}] fail! file:{2}, page:{3}, errno: {4}", name, key, key, info, rs));
                }

                var s = (byte*)g.result.ptr;
                // The unpacked full size, not the stored size, is the length of the chunk. The "@"
                // prefix makes Lua report the key as a file name in errors.
                if (XLua.LuaDLL.Lua.xluaL_loadbuffer(L, s, page.fullsize, "@" + key) != 0)
                {
                    var chunk = XLua.LuaDLL.Lua.lua_tostring(L, 1);
                    var error = XLua.LuaDLL.Lua.lua_tostring(L, -1);
                    return XLua.LuaDLL.Lua.luaL_error(L, "error loading module " + chunk + " from UnsafeReader " + error);
                }
            }

            // Returns 1, the count of values pushed: the compiled chunk.
            return 1;
        }


        private unsafe int read_lua(IntPtr L, string key, FilePage page)
        {
            var info = new CppFileTools.PageInfo()
            {
                size = page.size,
                offset = page.offset,
                mode = CppFileReadMode.Decompress | CppFileReadMode.Exor,
                mask = _mask,
            };

            var root = GetRootDirectory(storge);
            using (CppBufferGuard buffer = new CppBufferGuard())
            {
                // Stream storage reads through the asset-block reader using the plain pack file
                // name. Other storage reads a plain file at root joined with the hashed bunker
                // name. For example, root "/data" gives "/data/" plus the bunker, and root
                // "/data/" adds no second slash.
                if (storge == AssetStorge.Stream)
                {
		            var rs = CppFileTools.ReadAssetBlock(root, _packfile, info, ref buffer.result);
                    if (rs != 0)
                    {
                        throw new Exception(string.Format("{0} -- read [{1}] fail! file:{2}, page:{3}, errno: {4}", name, key, _packfile, info, rs));
                    }
                }
                else
                {
                    var loc = root.EndsWith("/") ? root + _bunker : root + "/" + _bunker;
                    var rs = CppFileTools.ReadFileBlock(loc, info, ref buffer.result);
                    if (rs != 0)
                    {
                        throw new Exception(string.Format("{0} -- read [{1}] fail! file:{2}, page:{3}, errno: {4}", name, key, loc, info, rs));
                    }
                }

                var s = (byte*)buffer.result.ptr;
                if (XLua.LuaDLL.Lua.xluaL_loadbuffer(L, s, page.fullsize, "@" + key) != 0)
                {
                    var chunk = XLua.LuaDLL.Lua.lua_tostring(L, 1);
                    var error = XLua.LuaDLL.Lua.lua_tostring(L, -1);
                    return XLua.LuaDLL.Lua.luaL_error(L, "error loading module " + chunk + " from UnsafeReader " + error);
                }
            }

            return 1;
        }


	}
}
