/*
 * Shows a subset of the element GameObjects chosen by one integer. Normally only the element at
 * the index is active. With _maskable set, the index is a bit mask, so 5 (binary 101) activates
 * elements 0 and 2. The index can also be set by element name, and every actual change raises the
 * change event with this object's name.
 */
using System;
using pure.ui;
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;
using GameObjectUtils = pure.utils.memory.GameObjectUtils;

namespace game.ui
{
	public abstract class GroupIndexVisible_Dll : UIBehaviour, IValueField<int>, IValueField<string>, ISelectableContainer, IUIChangable
	{
		public GameObject[] elements = new GameObject[0];

		void IValueField<int>.SetValue(int val)
		{
			set_index(val);
		}

		[SerializeField]
		private int _index;

		[SerializeField]
		private bool _maskable;

		/// <summary>
		/// Setting the current value again does nothing: elements are not refreshed and no event
		/// fires.
		/// </summary>
		private void set_index(int val)
		{
			if (this._index != val)
			{
				_index = val;
				internal_update();
				_changeListener.Invoke(name);
			}
		}

		private void internal_update()
		{
			int len = elements.Length;
			for (int i = 0; i < len; i++)
			{
				bool isVisible = _maskable ?
					((1 << i & _index) != 0)
					:
					_index == i;
				GameObjectUtils.SetActive(elements[i], isVisible);
			}
		}

		/// <summary>
		/// A name with no match gives -1, which hides every element in index mode and, since all
		/// its bits are set, shows every element in mask mode.
		/// </summary>
		void IValueField<string>.SetValue(string val)
		{
			int len = elements.Length;
			for (int i = 0; i < len; i++)
			{
				if (elements[i].name == val)
				{
					set_index(i);
					return;
				}
			}
			set_index(-1);
		}

		/// <summary>
		/// Returns an empty string when the index is out of range or that element is destroyed; in
		/// mask mode the raw mask is used as the index.
		/// </summary>
		string IValueField<string>.GetValue()
		{
			if (_index >= 0 && _index < elements.Length)
			{
				var go = elements[_index];
				if (go)
				{
					return go.name;
				}
			}
			return String.Empty;
		}

		public int GetValue()
		{
			return this._index;
		}

		private SimpleEvent<string> _changeListener = new SimpleEvent<string>();
		public void RemoveAllListeners()
		{
			_changeListener.RemoveAllListeners();
		}

		public void AddListener(Action<string> action)
		{
			_changeListener.AddListener(action);
		}

		public void RemoveListener(Action<string> action)
		{
			_changeListener.RemoveListener(action);
		}

		public void AddListener(LuaFunction call)
		{
			_changeListener.AddListener(call.Action<string>);
		}

		public void RemoveListener(LuaFunction call)
		{
			_changeListener.RemoveListener(call.Action<string>);
		}

		public int selectedIndex
		{
			set
			{
				this.set_index(value);
			}
			get
			{
				return this._index;
			}
		}

		public int length
		{
			get
			{
				return this.elements.Length;
			}
		}
	}
}
