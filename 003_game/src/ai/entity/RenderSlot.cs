/*
 * One render slot: an index, a display mode, a bone, a packed RGBA colour and a prefab hash,
 * exposed to Lua through XLua.
 */
using XLua;
using UnityEngine;
using pure.assetdb;
using pure.lua;
using pure.utils.mathTools;

namespace game.ai.entity
{
	[GCOptimize]
	[LuaCallCSharp]
	[LuaNameSpace]
	public struct RenderSlot
	{
		public int        index;
		public int        display;
		public int        bone;
		public uint       color;
		public HashCode prefab;

		/// <summary>
		/// A call with no arguments binds to the struct's implicit constructor, which gives the
		/// same all-zero values.
		/// </summary>
		public RenderSlot(int i = 0)
		{
			index   = i;
			prefab  = default;
			bone    = 0;
			display = 0;
			color   = 0;
		}

		/// <summary>
		/// BlackList keeps this member out of the XLua bindings, so Lua code cannot call it.
		/// </summary>
		[BlackList]
		public bool Equals(RenderSlot other)
		{
			return index == other.index
				   && display == other.display
				   && bone == other.bone
				   && color == other.color
				   && prefab.Equals(other.prefab);
		}

		[BlackList]
		public override bool Equals(object obj)
		{
			if (obj is RenderSlot r) return Equals(r);
			return false;
		}

		[BlackList]
		public override int GetHashCode()
		{
			// Overflow in the 397 multiply-xor mix is allowed to wrap.
			unchecked
			{
				var hashCode = index;
				hashCode              = hashCode * 397 ^ display;
				hashCode              = hashCode * 397 ^ bone;
				hashCode              = hashCode * 397 ^ (int) color;
				hashCode              = hashCode * 397 ^ prefab.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// Compares the same five fields as Equals, using the HashCode operator for the prefab.
		/// </summary>
		public static bool operator ==(RenderSlot a, RenderSlot b)
		{
			return a.index == b.index
				   && a.display == b.display
				   && a.bone == b.bone
				   && a.color == b.color
				   && a.prefab == b.prefab;
		}

		public static bool operator !=(RenderSlot a, RenderSlot b) { return !(a == b); }

		public bool Available() { return AssetUtils.Contains<GameObject>(prefab); }

		/// <summary>
		/// The colour word doubles as the variant number.
		/// </summary>
		[BlackList]
		public int variant => (int) color;

		/// <summary>
		/// Unpacks the colour as bytes from high to low into r, g, b, a, each divided by 255.
		/// </summary>
		[BlackList]
		public Color ucolor => new Color
							   {
								   r = ((color >> 24) & 0xff) * INV_FF,
								   g = ((color >> 16) & 0xff) * INV_FF,
								   b = ((color >> 8) & 0xff) * INV_FF,
								   a = (color & 0xff) * INV_FF
							   };

		[BlackList]
		public RenderDisplay rdisplay => (RenderDisplay) display;

		private const float INV_FF = 1f / 255f;

		[BlackList]
		public override string ToString() => $"{index},{rdisplay},{bone},{prefab}, {ucolor}";
	}
}
