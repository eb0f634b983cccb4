/*
 * Declares sealed ImageMeshEditor, adding no members to its base ImageMeshEditor_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ImageMeshEditor : ImageMeshEditor_Dll
    {
    }
}
