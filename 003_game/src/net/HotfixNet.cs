using pure.net;
using UnityEngine;

namespace game.net
{
    /// <summary>
    /// Networking startup hook.
    /// </summary>
    public static class HotfixNet
    {
        #region builtin init code
        
        /// <summary> Invokes on start, push in builtin startup.</summary>
        public static void Start()
        {
        }

        #endregion
    }
}
