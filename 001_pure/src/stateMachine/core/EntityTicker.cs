/*
 * Update list that ticks each registered entity in order on every Execute; setting pause,
 * disposing the list or clearing it stops the remaining entities of the current pass.
 */
using pure.ticker;
using UnityEngine;

namespace pure.stateMachine.core
{
    public class EntityTicker : pure.ticker.UpdateList<IComplexEntity, double>
    {
        public bool pause { get; set; }

        protected override void OnExecute(System.Collections.Generic.IList<IComplexEntity> queue, double now)
        {
            for (int i = 0, len = queue.Count; i < len; i++)
            {
                if (this.pause || this.disposed || this.clearing) break;
                if (queue[i] != null)
                {
                    queue[i].Tick(now);
                }
            }
        }
    }
}
