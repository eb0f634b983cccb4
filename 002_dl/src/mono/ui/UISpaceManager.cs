/*
 * Sealed subclass of UISpaceManager_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UISpaceManager : UISpaceManager_Dll
    {
    }
}
