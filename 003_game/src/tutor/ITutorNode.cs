/*
 * Tutorial step implemented in Lua and read from C# through this interface; status is the only
 * property C# can also write.
 */
using UnityEngine;
using XLua;

namespace game.tutor
{
	[CSharpCallLua]
	public interface ITutorNode
	{
		long groupId { get; }

		long guid { get; }

		string tutorKey { get; }

		string prefab { get; }

		int status { get; set; }

		int maxCount { get; }

		string description { get; }

		float duration { get; }

		Vector2 extend { get; }

		bool autoSize { get; }

		int shape { get; }

		object targetObject { get; }
	}
}
