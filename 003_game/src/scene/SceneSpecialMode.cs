/*
 * Bit-flag scene modes exposed to Lua; distinct bits let several modes combine in one value.
 */
using System;
using pure.lua;
using XLua;

namespace game.scene
{
	[LuaCallCSharp]
	[GCOptimize]
	[Flags]
	[LuaNameSpace]
	public enum SceneSpecialMode
	{
		None = 0,
		Plot = 1,
		Episode = 2,
		IOLock = 4,
		PlotPrefix = 8
	}
}
