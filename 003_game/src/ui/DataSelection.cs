/*
 * Holds a list's selected data objects in the order they were added, and the last one counts as
 * the current selection. Callers set two flags that choose single or multiple selection. A
 * DataProvider is used to turn the selection into indices and to drop selections whose data is no
 * longer in the provider.
 */
using System.Collections.Generic;
using pure.database;
using pure.ui;

namespace game.ui
{
	public class DataSelection
	{
		internal bool selectable;
		internal bool allowMultipleSelection;

		private List<object> _selection = new List<object>();

		/// <summary>
		/// Index in source of the most recent selection, or -1 when nothing is selected or the
		/// source is null or empty.
		/// </summary>
		internal int GetSelectionIndex(DataProvider source)
		{
			if (_selection.Count == 0 || source == null || source.Count == 0)
				return -1;
			return source.GetDataIndex(_selection[_selection.Count - 1]);
		}

		internal void SetSelectionIndex(DataProvider source, int value)
		{
			this.ClearSelection();
			if (value >= 0 && source != null && value < source.Count)
			{
				_selection.Add(source[value]);
			}
		}

		public object selectedData
		{
			get
			{
				if (_selection.Count == 0)
					return null;
				return _selection[_selection.Count - 1];
			}
			// Null clears everything. In multiple mode, assigning toggles: an object that is
			// already selected gets removed.
			set
			{
				if (value == null)
				{
					this.ClearSelection();
				}
				else if (this.allowMultipleSelection)
				{
					if (_selection.Contains(value))
					{
						_selection.Remove(value);
					}
					else
					{
						_selection.Add(value);
					}
				}
				else
				{
					this.ClearSelection();
					_selection.Add(value);
				}
			}
		}

		internal object[] selectedDatas
		{
			get
			{
				return _selection.ToArray();
			}
		}


		internal bool IsSelected(object data)
		{
			return _selection.Contains(data);
		}

		internal int Length
		{
			get
			{
				return this._selection.Count;
			}
		}

		private struct checker : pure.database.ArrayUtils.ICheck<object>
		{
			internal DataProvider set;
			public bool Check(object v)
			{
				return !set.Contains(v);
			}
		}

		/// <summary>
		/// True when ArrayUtils.RemoveOn reports more than zero entries for which checker finds the
		/// data missing from source.
		/// </summary>
		internal bool ResetSelection(DataProvider source)
		{
			var v = new checker{set = source};
			return ArrayUtils.RemoveOn(this._selection, v) > 0;
		}

		/// <summary>
		/// Returns whether the selection changed. Multiple mode toggles and sets item.selected
		/// itself. Single mode does nothing when selectable is off or the data is already selected,
		/// and never sets item.selected.
		/// </summary>
		internal bool OnItemClick(ISelectableItem item)
		{
			if (!item.selectable)
				return false;
			var v = item.data;
			if (this.allowMultipleSelection)
			{
				if (_selection.Contains(v))
				{
					_selection.Remove(v);
					item.selected = false;
				}
				else
				{
					_selection.Add(v);
					item.selected = true;
				}
				return true;
			}
			else
			{
				if (this.selectable && this.selectedData != v)
				{
					this.ClearSelection();
					_selection.Add(v);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Brings the selection in line with the flags: when not selectable it clears everything,
		/// and in single mode it keeps only the first, oldest entry. Either trim requests a Data
		/// invalidation on comp when comp is given.
		/// </summary>
		internal void UpdateStatus(UICore comp)
		{
			if (!this.selectable)
			{
				if (_selection.Count > 0)
				{
					_selection.Clear();
					if (comp != null)
					{
						comp.Invalidate(pure.utils.task.InvalidateType.Data);
					}
				}
				return;
			}

			if (!this.allowMultipleSelection && _selection.Count > 1)
			{
				_selection.RemoveRange(1, _selection.Count - 1);
				if (comp != null)
				{
					comp.Invalidate(pure.utils.task.InvalidateType.Data);
				}
				return;
			}
		}

		internal void ClearSelection()
		{
			_selection.Clear();
		}
	}
}
