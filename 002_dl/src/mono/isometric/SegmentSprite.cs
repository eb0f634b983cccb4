/*
 * Declares sealed SegmentSprite, adding no members to its base SegmentSprite_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class SegmentSprite : SegmentSprite_Dll
    {
    }
}
