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
        readonly List<Vector3> m_Normals = new List<Vector3>();
        readonly List<Vector4> m_Tangents = new List<Vector4>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<Vector4>[] m_UVs = { new List<Vector4>(), new List<Vector4>(), new List<Vector4>(), new List<Vector4>() };
        readonly List<int> m_Indices = new List<int>();

        public Bounds bounds { get; set; }
        public Rendering.IndexFormat indexFormat { get; set; }

        public int vertexCount
        {
            get { return m_Vertices.Count; }
        }

        public Vector3[] vertices
        {
            get { return m_Vertices.ToArray(); }
            set { SetVertices(new List<Vector3>(value)); }
        }

        public int[] triangles
        {
            get { return m_Indices.ToArray(); }
            set { SetTriangles(new List<int>(value), 0); }
        }

        public Vector2[] uv
        {
            get { return m_UVs[0].ConvertAll(v => (Vector2)v).ToArray(); }
            set { SetUVs(0, new List<Vector2>(value)); }
        }

        public Color[] colors
        {
            get { return m_Colors.ConvertAll(c => (Color)c).ToArray(); }
        }

        public void Clear(bool keepVertexLayout)
        {
            Clear();
        }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Normals.Clear();
            m_Tangents.Clear();
            m_Colors.Clear();
            foreach (var uv in m_UVs)
                uv.Clear();
            m_Indices.Clear();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_Vertices.Clear();
            m_Vertices.AddRange(inVertices);
        }

        public void SetVertices(Vector3[] inVertices)
        {
            SetVertices(new List<Vector3>(inVertices));
        }

        public void SetColors(List<Color32> inColors)
        {
            m_Colors.Clear();
            m_Colors.AddRange(inColors);
        }

        public void SetColors(List<Color> inColors)
        {
            SetColors(inColors.ConvertAll(c => (Color32)c));
        }

        public void SetUVs(int channel, List<Vector4> uvs)
        {
            m_UVs[channel].Clear();
            m_UVs[channel].AddRange(uvs);
        }

        public void SetUVs(int channel, List<Vector2> uvs) { SetUVs(channel, uvs.ConvertAll(v => (Vector4)v)); }
        public void SetUVs(int channel, List<Vector3> uvs) { SetUVs(channel, uvs.ConvertAll(v => (Vector4)v)); }
        public void SetUVs(int channel, Vector2[] uvs) { SetUVs(channel, new List<Vector2>(uvs)); }
        public void SetUVs(int channel, Vector4[] uvs) { SetUVs(channel, new List<Vector4>(uvs)); }

        public void GetUVs(int channel, List<Vector4> uvs)
        {
            uvs.Clear();
            uvs.AddRange(m_UVs[channel]);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            SetIndices(indices, topology, submesh);
            if (calculateBounds)
                RecalculateBounds();
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            SetIndices(indices.ToArray(), topology, submesh, calculateBounds);
        }

        /// <summary>
        /// Topology and submesh are ignored: the mesh holds one index list that every call
        /// replaces, and bounds are not recomputed, unlike Unity, which keeps indices per submesh
        /// and by default recalculates bounds here.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            m_Indices.Clear();
            m_Indices.AddRange(indices);
        }

        /// <summary>
        /// The submesh argument is ignored and all indices are replaced, unlike Unity, which sets
        /// only that submesh's triangles.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh)
        {
            m_Indices.Clear();
            m_Indices.AddRange(triangles);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Count == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Count];
            for (int i = 0; i + 2 < m_Indices.Count; i += 3)
            {
                int a = m_Indices[i], b = m_Indices[i + 1], c = m_Indices[i + 2];
                var f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += f;
                n[b] += f;
                n[c] += f;
            }
            m_Normals.Clear();
            foreach (var v in n)
                m_Normals.Add(v.normalized);
        }

        /// <summary>
        /// Fills every tangent with the fixed value (1, 0, 0, 1) instead of deriving it, unlike
        /// Unity, which computes tangents from the normals and the first UV channel.
        /// </summary>
        public void RecalculateTangents()
        {
            m_Tangents.Clear();
            for (int i = 0; i < m_Vertices.Count; i++)
                m_Tangents.Add(new Vector4(1f, 0f, 0f, 1f));
        }

        /// <summary>
        /// mergeSubMeshes is ignored, and with useMatrices only positions are transformed while
        /// normals and tangents are copied as they are, unlike Unity, which transforms them too.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            Clear();
            foreach (var ci in combine)
            {
                var src = ci.mesh;
                if (src == null)
                    continue;
                int start = m_Vertices.Count;
                foreach (var v in src.m_Vertices)
                    m_Vertices.Add(useMatrices ? ci.transform.MultiplyPoint(v) : v);
                m_Normals.AddRange(src.m_Normals);
                m_Tangents.AddRange(src.m_Tangents);
                m_Colors.AddRange(src.m_Colors);
                for (int k = 0; k < m_UVs.Length; k++)
                    m_UVs[k].AddRange(src.m_UVs[k]);
                foreach (var i in src.m_Indices)
                    m_Indices.Add(start + i);
            }
            RecalculateBounds();
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials;
        Material[] m_SharedMaterials = new Material[0];

        public bool enabled { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set
            {
                m_SharedMaterials = new[] { value };
                m_Materials = null;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set
            {
                m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
                m_Materials = null;
            }
        }

        public Material[] materials
        {
            get
            {
                if (m_Materials == null)
                    m_Materials = System.Array.ConvertAll(m_SharedMaterials, m => m == null ? null : new Material(m));
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get
            {
                var mats = materials;
                return mats.Length > 0 ? mats[0] : null;
            }
            set { materials = new[] { value }; }
        }

        internal virtual Mesh boundsMesh
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                return f ? f.sharedMesh : null;
            }
        }

        public Bounds bounds
        {
            get
            {
                var mesh = boundsMesh;
                if (mesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                var lb = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(lb.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? lb.max.x : lb.min.x, (i & 2) != 0 ? lb.max.y : lb.min.y, (i & 4) != 0 ? lb.max.z : lb.min.z)));
                return b;
            }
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
