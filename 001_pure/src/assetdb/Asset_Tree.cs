/*
 * Holds a set of trees decoded from an index file and paired with a sibling "_packed" file that
 * carries the bulk data. Load fetches and unzips the index, and ParseBytes picks a parser from the
 * header: TreePackageV1 for a known signature with type 1, TreePackageExpired otherwise. It then
 * fetches the paired packed asset and hands its raw bytes to the package. Lookups go by tree file
 * name. GetTrees, Contains and the interface GetData require a loaded package.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using pure.database.tree;
using pure.net;
using pure.refactor.serialize;
using pure.utils.fileTools;
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Tree : DataAsset, IMulitDataAsset<TreeCore>
	{
		private const string ROOT = "Assets/Res/Data/Output/Tree/";
		private TreePackage _package;
		public override AssetType type
		{
			get { return AssetType.Tree; }
		}

		TreeCore IMulitDataAsset<TreeCore>.GetData(string fileName)
		{
			if(!_package.TryGet(fileName, out TreeCore t))
			return null;
			return t;
		}

		/// <summary>
		/// For example, "Assets/Res/Data/Output/Tree/AI/Boss.bytes" becomes "tree/ai/boss.bytes".
		/// </summary>
		public static string FileToID(string raw)
		{
			return string.Format("tree/{0}", raw.Replace(ROOT, "")).ToLower();
		}

		/// <summary>
		/// For example, "Dir/boss.bytes" maps to "Dir/boss_packed.bytes", looked up in the Tree
		/// sheet.
		/// </summary>
		public Asset_Tree GetPackAsset()
		{
			var fileName = Path.GetFileNameWithoutExtension(file);
			var new_file = Path.GetDirectoryName(file) + "/" + fileName + "_packed.bytes";
			return db.Sheet(AssetType.Tree).SelectOne<Asset_Tree>(new_file);
		}

		public bool isPackedFile { get; private set; }

		protected override void OnRead()
		{
			// Any file whose path contains "packed", in any letter case, is marked as the data
			// half of a pair.
			isPackedFile = file.ToLower().Contains("packed");
		}

		public bool TryGetTree(string treeName, out TreeCore tree)
		{
			// Callers may pass a path; it is reduced with FileTools.GetFileName before the lookup.
			treeName = FileTools.GetFileName(treeName);
			tree = null;
			return _package != null && _package.TryGet(treeName, out tree);
		}
		public IEnumerable<TreeCore> GetTrees()
		{
			return _package.GetTrees();
		}
		
		protected override void ParseBytes(byte[] buffer)
		{
			if (buffer == null || buffer.Length == 0)
			{
				error = true;
				return;
			}
			var reader = new ByteReader(buffer);
			var sign = reader.ReadUint();
			// A buffer without this signature is handed in full to the older parser. With the
			// signature, only type 1 builds a package; other types leave _package as it was, which
			// Load then treats as an error.
			if (sign != 2873095098u)
			{
				_package = new TreePackageExpired(this).Parse(buffer);
				return;
			}
			var type = reader.ReadInt();
			if (type == 1)
			{
				_package = new TreePackageV1(this).Parse(buffer);
			}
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

			var bs = ByteArrayTools.UnZip(req.asset);
			ParseBytes(bs);
			if (error || _package == null)
			{
				error = true;
				yield break;
			}
			var pair_asset = GetPackAsset();
			if (pair_asset == null)
			{
				// A valid index with no matching packed asset is a hard failure, not an error
				// flag.
				throw new Exception(file + " has no pair packed");
			}
			req = Req_Bytes.From(pair_asset);
			req = AssetDB.loader.Load(req, true);
			while (!req.isDone)
				yield return null;
			if (req.error)
			{
				error = true;
				yield break;
			}

			_package.SetPackBuffer(req.asset);
		}

		public bool Contains(string fileName)
		{
			return _package.Contains(fileName);
		}


		protected override void OnDestroy()
		{
			_package = null;
		}
	}
}
