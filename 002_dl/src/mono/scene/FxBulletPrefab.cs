/*
 * Declares sealed FxBulletPrefab, adding no members to its base FxBulletPrefab_Dll.
 */
using pure.scene.asset;

namespace mono.scene
{
    public sealed class FxBulletPrefab : FxBulletPrefab_Dll
    {
    }
}
