/*
 * Keeps a persisted record of hot-update assemblies as a JSON array. Each entry holds an id,
 * version, hash and file size. AssemblyRecord.Read fills the dictionary from a file, by default
 * HotfixDll.asmRecordFile. Write serialises every entry back to the same kind of array, so Read
 * and Write must agree with AssemblyCache's FromJson and ToJson keys. AotLoaderFactory is a
 * separate entry point that hands out an AOT loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using pure.utils.fileTools;
using pure.utils.json;
using pure.utils.mathTools;
using GameObject = UnityEngine.GameObject;

namespace pure.assetdb
{
	public static class AotLoaderFactory
	{
		/// <summary>
		/// Builds a new AppAotLoader on each call; nothing is cached.
		/// </summary>
		public static IAotLoader GetLoader()
		{
			return new AppAotLoader();
		}
	}

	public class AssemblyRecord
	{
		public readonly Dictionary<string, AssemblyCache> assemblies = new Dictionary<string, AssemblyCache>();

		/// <summary>
		/// Starts from an empty dictionary, so a missing file or a non-array root leaves no
		/// records.
		/// </summary>
		public void Read(string file)
		{
			assemblies.Clear();
			if (!File.Exists(file))
			{
				return;
			}

			var c = Json.Parse(File.ReadAllText(file)) as JsonArray;
			if (c is null) return;
			for (int i = 0; i < c.Count; i++)
			{
				var child = c[i];
				var raw = new AssemblyCache();
				raw.FromJson(child);
				// When an id repeats in the file, the later entry overwrites the earlier one.
				if (!assemblies.ContainsKey(raw.id))
				{
					assemblies.Add(raw.id,raw);
				}
				else
				{
					assemblies[raw.id] = raw;
				}
			}
		}

		public void Read()
		{
			Read(HotfixDll.asmRecordFile);
		}
		
		public void Write(string file)
		{
			var jo = new JsonArray();
			foreach (var v in assemblies)
			{
				jo.Add(v.Value.ToJson());
			}

			var str = jo.ToString();
			FileTools.WriteFile(file, str);
		}

		public void Write()
		{
			Write(HotfixDll.asmRecordFile);
		}
	}

	public class AssemblyCache
	{
		public string id;
		public long version;
		public HashCode hash;
		public long fileSize;

		/// <summary>
		/// Reads the same four keys that ToJson writes; the hash travels as its string form and is
		/// parsed back here.
		/// </summary>
		internal void FromJson(JsonNode jo)
		{
			id = (string)jo["id"];
			var hashstr = (string)jo["hash"];
			hash = HashCode.Parse(hashstr);
			version = (long)jo["version"];
			fileSize = (long)jo["fileSize"];
		}

		internal JsonNode ToJson()
		{
			var jo = new JsonObject();
			jo["id"] = id;
			jo["hash"] = hash.ToString();
			jo["version"] = version;
			jo["fileSize"] = fileSize;
			return jo;
		}
	}
}
