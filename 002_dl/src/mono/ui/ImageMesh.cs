/*
 * Declares sealed ImageMesh, adding no members to its base ImageMesh_Dll.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class ImageMesh : ImageMesh_Dll
    {
    }
}
