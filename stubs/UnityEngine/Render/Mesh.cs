// Stand-in for the Unity engine: Mesh (vertex data lists), Renderer, MeshRenderer and lightmap settings
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0
    }

    public class Mesh : Object
    {
        readonly List<Vector3> m_Vertices = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<Vector2>[] m_UVs = { new List<Vector2>(), new List<Vector2>() };
        readonly List<int> m_Indices = new List<int>();

        public Vector3[] vertices
        {
            get { return m_Vertices.ToArray(); }
        }

        public int[] triangles
        {
            get { return m_Indices.ToArray(); }
        }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Colors.Clear();
            m_UVs[0].Clear();
            m_UVs[1].Clear();
            m_Indices.Clear();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_Vertices.Clear();
            m_Vertices.AddRange(inVertices);
        }

        public void SetColors(List<Color32> inColors)
        {
            m_Colors.Clear();
            m_Colors.AddRange(inColors);
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            m_UVs[channel].Clear();
            m_UVs[channel].AddRange(uvs);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            m_Indices.Clear();
            m_Indices.AddRange(indices);
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            m_Indices.Clear();
            m_Indices.AddRange(triangles);
        }
    }

    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int lightmapIndex { get; set; } = -1;

        public Material material
        {
            get
            {
                if (m_Material == null && sharedMaterial != null)
                    m_Material = new Material(sharedMaterial);
                return m_Material;
            }
            set { m_Material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }
}
