/*
 * Declares sealed GridFadeEffect, adding no members to its base GridFadeEffect_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GridFadeEffect : GridFadeEffect_Dll
    {
    }
}
