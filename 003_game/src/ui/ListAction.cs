/*
 * Integer codes for list input actions: click 0, press 1, release 2.
 */
using pure.lua;
using XLua;

namespace game.ui
{
	[LuaCallCSharp]
	[LuaNameSpace]
	public static class ListAction
	{
		public const int CLICK = 0;

		public const int PRESS = 1;

		public const int RELEASE = 2;
	}
}
