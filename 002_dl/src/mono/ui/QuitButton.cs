/*
 * Sealed subclass of QuitButton_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class QuitButton : QuitButton_Dll
    {
    }
}
