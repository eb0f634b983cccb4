/*
 * Holds the current VersionData in a static, settable property shared by all callers.
 */
using pure.assetdb;

namespace game.entry
{
    public static class GameHotConst
    {
        public static VersionData current { get; set; }
    }
}
