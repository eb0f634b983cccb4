// Stand-in for the Unity engine: VertexHelper (vertex and index lists filled into a Mesh)
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper : System.IDisposable
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public VertexHelper()
        {
        }

        public VertexHelper(Mesh m)
        {
            // Copies only positions, first UVs and colors, filling gaps from simpleVert; Unity's
            // constructor also copies the other UV sets, normals and tangents.
            var pos = m.vertices;
            var uv = m.uv;
            var col = m.colors;
            for (int i = 0; i < pos.Length; i++)
            {
                var v = UIVertex.simpleVert;
                v.position = pos[i];
                if (i < uv.Length)
                    v.uv0 = uv[i];
                if (i < col.Length)
                    v.color = col[i];
                m_Verts.Add(v);
            }
            m_Indices.AddRange(m.triangles);
        }

        public void Dispose()
        {
            Clear();
        }

        public int currentVertCount
        {
            get { return m_Verts.Count; }
        }

        public void Clear()
        {
            m_Verts.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Verts.Add(v);
        }

        public void AddVert(UIVertex v)
        {
            m_Verts.Add(v);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Verts[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Verts[i] = vertex;
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++)
                AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            int start = currentVertCount;
            m_Verts.AddRange(verts);
            foreach (var i in indices)
                m_Indices.Add(start + i);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void FillMesh(Mesh mesh)
        {
            // No vertex limit is checked here, while Unity throws when there are more than 65000
            // vertices.
            mesh.Clear();
            mesh.SetVertices(m_Verts.ConvertAll(v => v.position));
            mesh.SetColors(m_Verts.ConvertAll(v => v.color));
            mesh.SetUVs(0, m_Verts.ConvertAll(v => v.uv0));
            mesh.SetUVs(1, m_Verts.ConvertAll(v => v.uv1));
            mesh.SetTriangles(m_Indices, 0);
        }
    }
}
