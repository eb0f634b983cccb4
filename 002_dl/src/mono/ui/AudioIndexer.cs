/*
 * Declares sealed AudioIndexer, adding no members to its base AudioIndexer_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class AudioIndexer : AudioIndexer_Dll
    {
    }
}
