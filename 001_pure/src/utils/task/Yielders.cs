/*
 * Caches Unity yield instructions so coroutines can reuse them instead of allocating new ones on
 * each yield. Setting enabled to false makes every getter return a new instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions.Comparers;

namespace pure.utils.task
{
    public static class Yielders
    {
        private static readonly WaitForEndOfFrame m_end_frame = new WaitForEndOfFrame();
        private static readonly WaitForFixedUpdate m_fixed_calls = new WaitForFixedUpdate();

        /// <summary>
        /// Wait objects keyed by duration. Key equality uses Unity's FloatComparer, not default
        /// float equality.
        /// </summary>
        private static readonly Dictionary<float, WaitForSeconds> m_waitpool =
            new Dictionary<float, WaitForSeconds>(100, new FloatComparer());

        /// <summary>
        /// When false, the caches are bypassed, but entries already cached stay until
        /// ClearWaitForSeconds.
        /// </summary>
        public static bool enabled = true;

        public static WaitForEndOfFrame endOfFrame
        {
            get
            {
                if (!enabled) return new WaitForEndOfFrame();
                return m_end_frame;
            }
        }

        public static WaitForFixedUpdate fixUpdate
        {
            get
            {
                if (!enabled) return new WaitForFixedUpdate();
                return m_fixed_calls;
            }
        }

        public static WaitForSeconds GetWaitForSeconds(float seconds)
        {
            if (!enabled) { return new WaitForSeconds(seconds); }
            WaitForSeconds wfs;
            // A duration is created and stored the first time it is requested, and the cached
            // instance is shared afterwards.
            if (!m_waitpool.TryGetValue(seconds, out wfs)) { m_waitpool.Add(seconds, wfs = new WaitForSeconds(seconds)); }

            return wfs;
        }

        /// <summary>
        /// The cache never removes entries on its own, so callers that request many different
        /// durations must clear it.
        /// </summary>
        public static void ClearWaitForSeconds()
        {
            m_waitpool.Clear();
        }
    }
}
