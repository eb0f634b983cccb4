/*
 * UpdateList of tickers that calls Tick on every entry with the current time. With a positive
 * interval it throttles: it runs only when whole intervals have elapsed and passes a time snapped
 * to that interval grid. Setting pause stops the loop.
 */
using System.Collections.Generic;


namespace pure.ticker
{
    public class TickerHeap : UpdateList<ITicker, double>
    {
        public bool pause { get; set; }
        
        public TickerHeap()
        {
            _interval = 0;
        }

        public TickerHeap(float interval)
        {
            _interval = interval;
        }

        private readonly float _interval;
        
        /// <summary>
        /// -1 means not yet seeded; the first Execute seeds it and then returns because zero
        /// intervals have elapsed.
        /// </summary>
        private double _lastTime = -1;
        

        protected override void OnExecute(IList<ITicker> queue, double now)
        {
            if (_interval > 0)
            {
                if (_lastTime < 0)
                {
                    _lastTime = now;
                }

                // Example: interval 0.5, last time 2.0, now 3.3 gives tick 2, so the tickers get
                // 3.0 and 0.3 carries into the next call.
                var tick = (int) ((now - _lastTime) / _interval);
                if (tick < 1) return;
                now = _lastTime + _interval * tick;
                _lastTime = now;
            }

            // The count is fixed at the start, so items added during the pass wait for the next
            // Execute. Entries removed mid-pass are nulled by UpdateList, which is why nulls are
            // skipped, and pause, dispose or clear stop the pass at once.
            for (int i = 0, imax = queue.Count; i < imax; i++)
            {
                if(pause || disposed || clearing) break;
                var t = queue[i];
                if (t != null)
                    t.Tick(now);
            }
        }
    }
}
