/*
 * Two grid fill orders: column first (0) or row first (1).
 */
using pure.lua;

namespace game.ui
{
	[LuaNameSpace]
	public enum GridPositionPolicy
	{
		ColumnFirst,
		RowFirst
	}
}
