/*
 * Sealed subclass of UISpaceRotate_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UISpaceRotate : UISpaceRotate_Dll
    {
    }
}
