/*
 * Timed slow-downs. Each entry asks for a scale until its duetime. Update drops expired entries
 * and applies the smallest remaining scale, never above 1, to Unity's Time.timeScale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace pure.ticker
{

    public struct TimeScalar
    {
        public float scalar;
        public double duetime;

        
        private static List<TimeScalar> s_timescalar = new List<TimeScalar>();
        
        public static void Add(TimeScalar scalar)
        {
            s_timescalar.Add(scalar);
            // Applies the new entry at once, using the cached SystemTime time.
            Update(SystemTime.GetTime());
        }

        public static float timeScale { get; private set; } = 1;
        
        public static void Update(double now)
        {
            var scale = 1f;
            // Iterates backwards so RemoveAt does not skip entries. Example: entries 0.5 due at 10
            // and 0.2 due at 5, with now at 6: the 0.2 entry is removed and the scale becomes 0.5.
            // Scalars above 1 never raise the scale.
            for (var i = s_timescalar.Count - 1; i >= 0; i--)
            {
                var t = s_timescalar[i];
                if (now >= t.duetime)
                {
                    s_timescalar.RemoveAt(i);
                    continue;
                }

                if (t.scalar < scale)
                    scale = t.scalar;
            }

            // Writes only when the change exceeds 0.01; the timeScale property changes only on
            // such a write.
            if (Mathf.Abs(Time.timeScale - scale) > 0.01)
            {
                Time.timeScale = scale;
                timeScale = scale;
            }
        }
    }
}
