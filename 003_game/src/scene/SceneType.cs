/*
 * Scene categories as single-bit flags, so one mask can name several types at once; no member has
 * the value zero.
 */
using System;
using pure.lua;

namespace game.scene
{
	[LuaNameSpace]
	[Flags]
	public enum SceneType
	{
		Wild = 1,
		MainCity = 2,
		MultiField = 4,
		MainField = 8,
		SingleField = 0x10,
		UnionCity = 0x20,
		Scene_6 = 0x40,
		Scene_7 = 0x80,
		Scene_8 = 0x100,
		Scene_9 = 0x200,
		Scene_10 = 0x400,
		Scene_11 = 0x800,
		Scene_12 = 0x1000,
		Scene_13 = 0x2000,
		Scene_14 = 0x4000,
		Scene_15 = 0x8000,
		Scene_16 = 0x10000
	}
}
