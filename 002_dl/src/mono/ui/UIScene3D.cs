/*
 * Sealed subclass of UIScene3D_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIScene3D : UIScene3D_Dll
    {
    }
}
