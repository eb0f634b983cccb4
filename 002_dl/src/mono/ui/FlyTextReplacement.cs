/*
 * Declares sealed FlyTextReplacement, adding no members to its base FlyTextReplacement_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class FlyTextReplacement : FlyTextReplacement_Dll
    {
    }
}
