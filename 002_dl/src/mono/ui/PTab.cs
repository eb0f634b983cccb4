/*
 * Sealed subclass of PTab_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PTab : PTab_Dll
    {
    }
}
