/*
 * Declares sealed FpsText, adding no members to its base FpsText_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class FpsText : FpsText_Dll
    {
    }
}
