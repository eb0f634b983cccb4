/*
 * Min and size pair passed to Lua, where GCOptimize avoids boxing it.
 */
using pure.lua;
using XLua;

namespace game.ui
{
	[LuaCallCSharp]
	[GCOptimize]
	public struct ScrollVO
	{
		public int min;

		public int size;
	}
}
