/*
 * Sealed subclass of SpaceRoot_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class SpaceRoot : SpaceRoot_Dll
    {
    }
}
