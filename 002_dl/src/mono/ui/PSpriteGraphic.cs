/*
 * Sealed subclass of PSpriteGraphic_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PSpriteGraphic : PSpriteGraphic_Dll
    {
    }
}
