/*
 * List helpers: removal by a check object, a Fisher–Yates shuffle and an in-place reverse.
 */
using System;
using System.Collections.Generic;

namespace pure.database
{
    public static class ArrayUtils
    {
        public interface ICheck<in T>
        {
            bool Check(T v);
        }

        private static readonly Random s_random = new Random();

        public static int RemoveOn<T, TC>(this List<T> list, TC check) where TC : ICheck<T>
        {
            // Kept items are compacted to the front in one pass; for example, removing even
            // numbers from [1,2,3,4] leaves [1,3] and returns 2.
            var j = 0;
            for (var i = 0; i < list.Count; i++)
            {
                if (!check.Check(list[i]))
                    list[j++] = list[i];
            }
            var removed = list.Count - j;
            list.RemoveRange(j, removed);
            return removed;
        }

        public static void Shuffle<T>(IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                // Next(i + 1) can return i, so an item may stay where it is.
                var k = s_random.Next(i + 1);
                (list[i], list[k]) = (list[k], list[i]);
            }
        }

        public static void Reverse<T>(IList<T> list)
        {
            for (int i = 0, k = list.Count - 1; i < k; i++, k--)
                (list[i], list[k]) = (list[k], list[i]);
        }
    }
}
