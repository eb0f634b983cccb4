/*
 * Value bundle of time, frame count, scaled and unscaled deltas, plus stime and sdelta.
 */
namespace pure.ticker
{
    public struct TimeVo
    {
        public double time;
        public long frame;

        public double delta;
        public double unscaledDelta;

        public double stime;
        public double sdelta;
    }
}
