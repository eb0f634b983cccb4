/*
 * Status and mode enums plus interfaces for a behavior-tree runtime; IBehaviorInput supplies the
 * clock, time scale, work data and processing mode, and IDistributor fills a caller-supplied map
 * of TreeCore instances keyed by int.
 */
using System.Collections.Generic;

namespace pure.behavior
{
    public enum BehaviorStatus
    {
        Running = 0,
        Success = 1,
        Failure = 2,
    }

    public interface IBTContext
    {
        pure.database.tree.CompStatus status { get; set; }
        void Reset();
        void Stop();
    }

    public interface IBTRunner : pure.ticker.IRunner, pure.ticker.ITicker
    {
        int runnerId { get; }
        int sourceId { get; }
        string sourceKey { get; }
    }

    public interface IBehaviorInput
    {
        double now { get; }
        pure.utils.timeScale.TimeScale GetTimeScale();
        BtWorkData workData { get; }
        ProcessMode mode { get; }
    }

    public interface IDistributor
    {
        void FindRunning(IBehaviorInput input, Dictionary<int, pure.database.tree.TreeCore> to);
    }

    public enum ProcessMode
    {
        Normal = 0,
        Quick = 1,
    }

    public enum RunMode
    {
        Forever = 0,
        Once = 2,
    }
}
