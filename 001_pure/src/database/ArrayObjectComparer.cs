/*
 * Base comparer that sorts null after every non-null value and passes non-null pairs to
 * CompareUnit. The same reference, including two nulls, compares equal without calling
 * CompareUnit.
 */
using System.Collections.Generic;

namespace pure.database
{
    public abstract class ArrayObjectComparer<T> : IComparer<T> where T : class
    {
        public int Compare(T a, T b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return 1;
            if (b == null) return -1;
            return CompareUnit(a, b);
        }

        protected abstract int CompareUnit(T a, T b);
    }
}
