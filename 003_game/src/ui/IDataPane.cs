/*
 * Data list that also renders its entries: data becomes ISelectableItem instances through a
 * pluggable IGridFactory, skins are looked up by index or by name, and list events and OnRender
 * are raised.
 */
using System;
using pure.ui;
using pure.utils.events;
using UnityEngine;

namespace game.ui
{
	public interface IDataPane : IUIChangable, IEventDispatcher<string>, IEventInvoker, ILuaEvent, IValueField<object>, IDataList,
		IEventDispatcher<string, ListEvent>, IPreInstantiatable
	{
		/// <summary>
		/// The new modifier hides a base member of the same name and narrows its return type to
		/// ISelectableItem.
		/// </summary>
		new ISelectableItem DataToItem(object data);

		ISelectableItem GetItemAt(int index);

		ISelectableItem[] GetRenderItems();

		GameObject GetSkinAt(int index);

		GameObject GetSkinAt(string name);

		int skinCount { get; }

		int skinIndex { get; set; }

		void SetFactory(IGridFactory val);

		void InvokeListEvent(ListEvent evt);

		Action OnRender { get; set; }
	}
}
