/*
 * Sealed subclass of UITabNavigagor_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UITabNavigagor : UITabNavigagor_Dll
    {
    }
}
