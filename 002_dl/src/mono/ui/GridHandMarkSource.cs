/*
 * Declares sealed GridHandMarkSource, adding no members to its base GridHandMarkSource_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GridHandMarkSource : GridHandMarkSource_Dll
    {
    }
}
