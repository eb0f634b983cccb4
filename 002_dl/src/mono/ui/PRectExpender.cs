/*
 * Sealed subclass of PRectExpender_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PRectExpender : PRectExpender_Dll
    {
    }
}
