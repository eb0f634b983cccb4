using System.Collections.Generic;

namespace game.ui
{
    /// <summary>
    /// The data list of a pane. A null entry is kept as ReferenceNull, so it still gets a cell.
    /// </summary>
    public class DataProvider
    {
        private readonly List<object> _list = new List<object>();

        public int Count => _list.Count;

        public object this[int index] => _list[index];

        public void SetData(IList<object> data)
        {
            _list.Clear();
            if (data == null) return;
            foreach (var item in data)
                _list.Add(item ?? new ReferenceNull());
        }

        public bool Contains(object data)
        {
            return _list.Contains(data);
        }

        public int GetDataIndex(object data)
        {
            return _list.IndexOf(data);
        }
    }

    public sealed class ReferenceNull
    {
    }
}
