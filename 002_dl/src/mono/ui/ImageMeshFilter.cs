/*
 * Declares sealed ImageMeshFilter, adding no members to its base ImageMeshFilter_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ImageMeshFilter : ImageMeshFilter_Dll
    {
    }
}
