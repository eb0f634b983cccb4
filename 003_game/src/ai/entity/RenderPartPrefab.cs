/*
 * A prefab address paired with a variant word whose four bytes double as an RGBA tint, exposed to
 * Lua.
 */
using UnityEngine;
using pure.utils.mathTools;
using pure.lua;
using XLua;
using pure.assetdb;

namespace game.ai.entity
{
	[LuaNameSpace]
	[LuaCallCSharp]
	public struct RenderPartPrefab
	{
		public readonly string prefab;
		public readonly uint   varient;

		public RenderPartPrefab(string p = "", uint v = 0)
		{
			prefab  = p;
			varient = v;
		}

		/// <summary>
		/// A GUID hash is turned into an asset path at construction, so equality and hashing
		/// compare paths.
		/// </summary>
		public RenderPartPrefab(HashCode h, uint v = 0) {
			prefab  = AssetUtils.GUIDToPath<GameObject>(h);
			varient = v;
		}

		/// <summary>
		/// An empty or null prefab hashes as 0, so both compare only by variant.
		/// </summary>
		public override int GetHashCode() {
			return ((string.IsNullOrEmpty(prefab) ? 0 : prefab.GetHashCode()) * 397)
				   ^ varient.GetHashCode();
		}

		/// <summary>
		/// Fails on an empty prefab without asking the asset system; file is empty unless the
		/// address resolves.
		/// </summary>
		public bool Available(out string file) {
			file = string.Empty;
			return !string.IsNullOrEmpty(prefab)
				   && AssetUtils.AddressToPath<GameObject>(prefab, out file);
		}

		public static bool operator ==(RenderPartPrefab lhs, RenderPartPrefab rhs) {
			return lhs.prefab == rhs.prefab && lhs.varient == rhs.varient;
		}

		public static bool operator !=(RenderPartPrefab lhs, RenderPartPrefab rhs) { return !(lhs == rhs); }

		public static implicit operator string(RenderPartPrefab v) { return v.prefab; }

		public static implicit operator RenderPartPrefab(string v) { return new RenderPartPrefab(v); }

		public override bool Equals(object obj)
		{
			if (obj is RenderPartPrefab r) return r == this;
			return false;
		}

		public override string ToString() => $"RPP({prefab}, {varient})";

		private const float INV_FF = 1f / 255f;

		/// <summary>
		/// Bytes from high to low are r, g, b, a; for example 0xFF8000FF gives (1, 0.502, 0, 1).
		/// </summary>
		public Color color => new Color
							  {
								  r = ((varient >> 24) & 0xff) * INV_FF,
								  g = ((varient >> 16) & 0xff) * INV_FF,
								  b = ((varient >> 8) & 0xff) * INV_FF,
								  a = (varient & 0xff) * INV_FF
							  };
	}
}
