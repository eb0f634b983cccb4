/*
 * Sealed subclass of SpriteCollection_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class SpriteCollection : SpriteCollection_Dll
    {
    }
}
