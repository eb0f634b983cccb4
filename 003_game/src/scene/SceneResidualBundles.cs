/*
 * Parks the bundle collections that scenes release and unlocks all of them together on Clear. The
 * set ignores repeated additions, so each collection is unlocked once per Clear.
 */
using System.Collections.Generic;
using pure.assetdb;

namespace game.scene
{
    public static class SceneResidualBundles
    {
        private static readonly HashSet<BundleCollection> s_residual = new HashSet<BundleCollection>();

        public static void Add(BundleCollection collection)
        {
            s_residual.Add(collection);
        }

        public static void Clear()
        {
            foreach (var set in s_residual) {
                set.Unlock();
            }
            s_residual.Clear();
        }
    }
}
