/*
 * Sealed subclass of SpaceExtra_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class SpaceExtra : SpaceExtra_Dll
    {
    }
}
