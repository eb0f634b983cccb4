/*
 * Item callbacks written in Lua: most receive the item, its data and its index, and draw, init,
 * remove and click also get column and row.
 */
using XLua;

namespace game.ui
{
	public interface ILuaItem
	{
		void draw(ISelectableItem item, object data, int index, int col, int row);

		void onDrag(ISelectableItem item, object data, int index, int status);

		void onDrop(ISelectableItem item, object data, int index, ISelectableItem droper, object dropData, int status);

		bool dropable(ISelectableItem item, object data, ILuaItem dragger, object dragData);

		void onInit(ISelectableItem item, object data, int index, int col, int row);

		void onRemove(ISelectableItem item, object data, int index, int col, int row);

		void onSelectChange(ISelectableItem item, object data, bool selected);

		void onClick(ISelectableItem item, object data, int index, int col, int row);

		/// <summary>
		/// BlackList keeps Dispose out of the XLua bindings, so Lua never sees it.
		/// </summary>
		[BlackList]
		void Dispose();
	}
}
