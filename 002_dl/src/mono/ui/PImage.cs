/*
 * Sealed subclass of PImage_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PImage : PImage_Dll
    {
    }
}
