/*
 * Holds a bundle of state-machine controllers decoded from one data file into a map keyed by file
 * name. Load fetches the bytes, unzips them and decodes the whole group at once. GetData and
 * Contains answer from that map and return null or false before loading or after OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using pure.net;
using pure.refactor.serialize;
using pure.stateMachine.machine;
using UnityEngine;

namespace pure.assetdb
{
	public sealed class Asset_Machine : DataAsset, IMulitDataAsset<CpxController>
	{
		private const string ROOT = "Assets/Res/Data/Output/Machine/";
		private Dictionary<string, CpxController> _controlMap;

		public override AssetType type
		{
			get { return AssetType.Machine; }
		}

		/// <summary>
		/// Takes already-unzipped bytes; Load unzips before decoding and does not go through this
		/// method.
		/// </summary>
		protected override void ParseBytes(byte[] bytes)
		{
			if (bytes != null)
			{
				parse_machines(bytes);
			}
			else
			{
				error = true;
			}
		}

		public override IEnumerator Load()
		{
			var req = Req_Bytes.From(this);
			req = AssetDB.loader.Load(req, true);
			while (!req.isDone) yield return null;
			if (req.error)
			{
				error = true;
				yield break;
			}

			// isDone is raised before decoding, so a waiter can resume in the same step that the
			// map is being built.
			isDone = true;
			parse_machines(ByteArrayTools.UnZip(req.asset));
		}

		protected override void OnDestroy()
		{
			_controlMap = null;
		}

		private void parse_machines(byte[] bytes)
		{
			_controlMap = CpxDecoder.DecodeGroup(bytes);
		}

		public CpxController GetData(string fileName)
		{
			if (_controlMap == null || !_controlMap.TryGetValue(fileName, out var a))
			{
				return null;
			}

			return a;
		}

		public bool Contains(string fileName)
		{
			return _controlMap != null && _controlMap.ContainsKey(fileName);
		}
	}
}
