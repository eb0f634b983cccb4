/*
 * Declares sealed EntityNearByRetriever, adding no members to its base EntityNearByRetriever_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class EntityNearByRetriever : EntityNearByRetriever_Dll
    {
    }
}
