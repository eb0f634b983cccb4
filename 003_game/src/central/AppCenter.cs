/*
 * Exposes app-wide statics: a fixed Android ABI constant, the running GameEntity and AssetDB's
 * shared load queue.
 */
using game.entry;
using pure.net;
using pure.assetdb;

namespace game.central
{
    public static class AppCenter
    {
        public const AppAbi ABI = AppAbi.Android;
        public static GameEntity entity;

        public static LoadQueue loader => AssetDB.loader;
    }
}
