/*
 * Sealed subclass of ScrollIndexer_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ScrollIndexer : ScrollIndexer_Dll
    {
    }
}
