/*
 * Map size flags: Unknown is zero, and Big and Small can combine.
 */
using System;

namespace game.ui
{
	[Flags]
	public enum MapSize
	{
		Unknown = 0,
		Big = 1,
		Small = 2
	}
}
