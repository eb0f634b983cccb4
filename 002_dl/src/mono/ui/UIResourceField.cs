/*
 * Sealed subclass of UIResourceField_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIResourceField : UIResourceField_Dll
    {
    }
}
