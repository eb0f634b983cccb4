/*
 * Holds tickers in a TickerHeap and calls its Execute with the current SystemTime on every
 * LateUpdate; Add and Remove pass straight through to the heap.
 */
using pure.ticker;

using UnityEngine;

namespace pure.scene
{
    public abstract class SimpleTicker_Dll : MonoBehaviour
    {
        private TickerHeap _heap = new TickerHeap();

        public void Add(ITicker tick)
        {
            _heap.Add(tick);
        }

        public void Remove(ITicker tick)
        {
            _heap.Remove(tick);
        }

        protected void LateUpdate()
        {
            _heap.Execute(SystemTime.GetTime());
        }
    }
}
