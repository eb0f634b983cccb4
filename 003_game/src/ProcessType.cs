/*
 * How a plot advances: to the next step by default, or by quick completion.
 */
using pure.lua;

namespace game
{
	namespace ai
	{
		namespace scenetree
		{
			[LuaNameSpace]
			public enum ProcessType
			{
				Next = 0,
				QuickComplete
			}
		}
	}
}
