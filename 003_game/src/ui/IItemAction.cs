/*
 * Behaviour plugged into an ISelectableItem: drawing, clicks, init and removal, selection changes,
 * the fade control for entering or leaving, and drag-and-drop acceptance, dragging and dropping,
 * plus size checks and closure clicks. Each call receives the item along with its data or drag
 * data.
 */
using static game.ui.CellFade_Dll;
using pure.ui;

namespace game.ui
{
	public interface IItemAction
	{
		void Draw(ISelectableItem item, object data);

		void OnClick(ISelectableItem item, object data);

		void OnInit(ISelectableItem item, object data);

		void OnRemove(ISelectableItem item, object data);

		bool OnSelectChanged(ISelectableItem item, object data);

		string GetFadeControl(ISelectableItem item, object data, CellInOut inout);

		bool IsDropAcceptable(ISelectableItem item, DragData d);

		void OnDrop(ISelectableItem item, string n, DragData dropper, DropStatus st);

		void OnDrag(ISelectableItem item, string n, DragData dropper);

		bool IsSizeDirty(ISelectableItem item, object data);

		void OnClosureClick(ISelectableItem item, object data, object call);

		void Dispose();
	}
}
