/*
 * Flag enum of time-scale targets, and a struct pairing a TimeScale with a duetime.
 */
using System;

namespace pure.utils.timeScale
{
    [Flags]
    public enum TimeScaleType
    {
        Animation = 1,
        BulletFly = 2
    }
    
    public struct TimeScaleData
    {
        public TimeScale scale;
        public double    duetime;
    }
}
