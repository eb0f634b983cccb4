/*
 * Tick contract taking a timestamp, a phase enum, and a struct that pairs a timestamp with a
 * phase.
 */
namespace pure.ticker
{
    public enum TickPhase
    {
        Update,
        LateUpdate,
        AIUpdate
    }
    
    public struct TickBody
    {
        public double    now;
        public TickPhase phase;
    }


    public interface ITicker
    {
        void Tick(double now);

    }
}
