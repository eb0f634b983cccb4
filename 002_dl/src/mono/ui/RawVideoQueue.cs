/*
 * Sealed subclass of RawVideoQueue_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class RawVideoQueue : RawVideoQueue_Dll
    {
    }
}
