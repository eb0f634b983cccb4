/*
 * Sealed subclass of LangImage_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class LangImage : LangImage_Dll
    {
    }
}
