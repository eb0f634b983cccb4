/*
 * Keeps items in a fixed-size array used as a circular buffer. _head marks the oldest item and
 * _count says how many follow it, with every position wrapping modulo the array length. Add makes
 * room through Shift when the ring is full. The Capacity setter rebuilds the array and keeps the
 * newest items. The indexer turns a logical position into a pointer to its element.
 */
using System;

namespace pure.database
{
    /// <summary>
    /// Ring of unmanaged items of fixed capacity; adding to a full ring overwrites the oldest.
    /// Pointers from Add and the indexer are valid only while FixBlock() is pinned.
    /// </summary>
    public unsafe class UnsafeRepeatList<T> where T : unmanaged
    {
        private T[] _block;
        private int _head;
        private int _count;

        public UnsafeRepeatList(int capacity)
        {
            _block = new T[capacity];
        }

        public int Count => _count;

        public int Capacity
        {
            get => _block.Length;
            set
            {
                if (value == _block.Length) return;
                var block = new T[value];
                // Keeps the newest n items in order, starting at slot 0. Example: length 4, head
                // 2, count 4 and new capacity 2 give n = 2; the loop copies old slots (2+4-2+0)%4
                // = 0 and 1, which hold the two newest items.
                int n = Math.Min(_count, value);
                for (int i = 0; i < n; i++)
                    block[i] = _block[(_head + _count - n + i) % _block.Length];
                _block = block;
                _head = 0;
                _count = n;
            }
        }

        public T[] FixBlock()
        {
            return _block;
        }

        public T* this[int index]
        {
            get
            {
                fixed (T* p = &_block[(_head + index) % _block.Length])
                    return p;
            }
            // Copies the pointed-to value into the slot; the pointer itself is not kept.
            set => _block[(_head + index) % _block.Length] = *value;
        }

        public T* Add()
        {
            // Dropping the oldest item first keeps the count within capacity, so the slot picked
            // next is the one just freed. Example: capacity 3, full, head 0; Shift makes head 1
            // and count 2, and the new slot is (1+2)%3 = 0.
            if (_count == _block.Length)
                Shift();
            int i = (_head + _count++) % _block.Length;
            _block[i] = default;
            return this[_count - 1];
        }

        public void Shift()
        {
            if (_count == 0) return;
            _head = (_head + 1) % _block.Length;
            _count--;
        }

        public void Clear()
        {
            // Only the indexes are reset and stale values stay in the array; Add sets each reused
            // slot to default before handing it out.
            _head = 0;
            _count = 0;
        }
    }
}
