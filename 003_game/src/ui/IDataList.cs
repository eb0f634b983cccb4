/*
 * Indexed list of object data that dispatches named list events; the selection can be set either
 * by data or by index.
 */
using System.Collections.Generic;
using pure.ui;
using pure.utils.events;

namespace game.ui
{
	public interface IDataList : IEventDispatcher<string, ListEvent>, IEventInvoker, ILuaEvent
	{
		object selectedData { get; set; }

		int selectedIndex { get; set; }

		object GetDataAt(int index);

		void SetList(IList<object> value);

		bool selectable { get; }

		int length { get; }
	}
}
