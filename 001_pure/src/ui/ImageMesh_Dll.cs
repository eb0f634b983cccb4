using UnityEngine;

namespace pure.ui
{
    /// <summary>
    /// Mesh asset for an Image: sprite, vertex positions, uvs and triangle indices.
    /// </summary>
    public abstract class ImageMesh_Dll : ScriptableObject
    {
        public Sprite sprite;
        public Mesh mesh;
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uvs = new Vector2[0];
        public int[] indices = new int[0];
    }
}
