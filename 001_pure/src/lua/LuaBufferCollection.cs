/*
 * Keeps one shared Asset_Lua; UnSafeReader loads named Lua through it, and returns -1 before
 * SetMeta or after Clear.
 */
using System;
using pure.assetdb;

namespace pure.lua
{
	public static class LuaBufferCollection
	{
		private static pure.assetdb.Asset_Lua s_meta;
		public static int UnSafeReader(System.IntPtr L, string name)
		{
			return s_meta == null ? -1 : s_meta.LoadLua(L, name);
		}

		public static void SetMeta(pure.assetdb.Asset_Lua v)
		{
			s_meta = v;
		}
		public  static void Clear()
		{
			s_meta = null;
}
    }
}
