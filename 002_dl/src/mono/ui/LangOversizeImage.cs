/*
 * Sealed subclass of LangOversizeImage_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class LangOversizeImage : LangOversizeImage_Dll
    {
    }
}
