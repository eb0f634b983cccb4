/*
 * Drives all tickers from Unity. The static constructor creates an update heap and a later heap
 * and attaches a hidden MonoBehaviour to a long-lived object. Its Update refreshes SystemTime and
 * then runs the update heap, its LateUpdate runs the later heap with the same cached time, and
 * OnApplicationQuit sets SystemTime.applicationQuit.
 */
using pure.utils.memory;

namespace pure.ticker
{
    public static class TickerCenter
    {
        
        private class ticker : UnityEngine.MonoBehaviour
        {
            private void Update()
            {
                tick();
            }

            private void LateUpdate()
            {
                // No SystemTime.Update here, so late tickers see the time cached during this
                // frame's Update.
                s_later.Execute(SystemTime.GetTime());
            }

            private void OnApplicationQuit()
            {
                SystemTime.applicationQuit = true;
            }
        }
        private static readonly ticker m_updator;

        static TickerCenter()
        {
            s_update = new TickerHeap();
            s_later = new TickerHeap();
            // The component is created when TickerCenter is first touched, so tickers only run
            // after some code references this class.
            if(!m_updator)
            {
                m_updator = GameObjectUtils.longLiveObject.AddComponent<ticker>();
            }
        }



        private static readonly TickerHeap s_update;
        private static readonly TickerHeap s_later;



        internal static void Add(ITicker t)
        {
            s_update.Add(t);
        }

        internal static void Remove(ITicker t)
        {
            s_update.Remove(t);
        }

        public static void LaterTick(ITicker t)
        {
            s_later.Add(t);
        }

        /// <summary>
        /// Removes the ticker from the later heap, the counterpart of LaterTick.
        /// </summary>
        public static void MoveLater(ITicker t)
        {
            s_later.Remove(t);
        }


        private static void tick()
        {
            // SystemTime is refreshed first, so every ticker in the heap reads the same frame
            // time.
            SystemTime.Update();
            s_update.Execute(SystemTime.GetTime());
        }
    }
}
