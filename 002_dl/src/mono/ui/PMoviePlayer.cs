/*
 * Sealed subclass of PMoviePlayer_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PMoviePlayer : PMoviePlayer_Dll
    {
    }
}
