using System.Collections.Generic;

namespace pure.database
{
    /// <summary>
    /// Weighted picks without repeats: each element is chosen with a chance proportional to its
    /// weight among those not chosen yet.
    /// </summary>
    public static class ArrayRandom_ListMode
    {
        public static void Random<T>(IList<T> source, IList<T> result, int count) where T : IRandomElement
        {
            var left = new List<T>(source);
            while (result.Count < count && left.Count > 0)
            {
                float total = 0;
                for (var i = 0; i < left.Count; i++) total += left[i].GetWeight();
                var pick = UnityEngine.Random.Range(0f, total);
                var index = left.Count - 1;
                for (var i = 0; i < left.Count; i++)
                {
                    pick -= left[i].GetWeight();
                    if (pick >= 0) continue;
                    index = i;
                    break;
                }
                result.Add(left[index]);
                left.RemoveAt(index);
            }
        }
    }
}
