/*
 * Sealed subclass of UISceneSpace_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UISceneSpace : UISceneSpace_Dll
    {
    }
}
