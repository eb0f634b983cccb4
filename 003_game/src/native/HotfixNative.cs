using pure.native;

namespace game.native
{
    public static class HotfixNative
    {
        #region builtin init code
        /// <summary> Invokes on start, push in builtin startup.</summary>
        public static void Start()
        {
            // Native startup is handed entirely to NativeManager.
            NativeManager.Start();
        }
        #endregion
    }
}
