/*
 * Sealed subclass of PMovieClip_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PMovieClip : PMovieClip_Dll
    {
    }
}
