/*
 * Generates a flat grid mesh in one pass over its vertex rows, adding each vertex, its uv and its
 * quad's six indices together, then hands the three lists to a new Unity mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.mono.isometric {
/// <summary>
/// Builds a flat grid on the y=0 plane from (0,0) to (width,height), split into xseg by yseg
/// quads; uvs run from bias to 1 - bias.
/// </summary>
public static class QuadGenerator {
    public static Mesh Generate(float width, float height, int xseg, int yseg, float bias) {
        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var indices = new List<int>();
        for (var l = 0; l <= yseg; l++) {
            for (var k = 0; k <= xseg; k++) {
                float u = (float) k / xseg, v = (float) l / yseg;
                vertices.Add(new Vector3(width * u, 0, height * v));
                // bias insets the uvs from both edges: bias 0.1 maps u 0..1 to 0.1..0.9.
                uvs.Add(new Vector2(bias + (1 - 2 * bias) * u, bias + (1 - 2 * bias) * v));
                // Vertices on the last row or column close quads but start none.
                if (l == yseg || k == xseg) continue;
                // Example xseg 2, p 0: triangles (0,3,4) and (4,1,0) split the quad along its
                // diagonal from vertex 0 to vertex 4.
                var p = l * (xseg + 1) + k;
                indices.Add(p);
                indices.Add(p + xseg + 1);
                indices.Add(p + xseg + 2);
                indices.Add(p + xseg + 2);
                indices.Add(p + 1);
                indices.Add(p);
            }
        }
        var mesh = new Mesh {name = "__QUAD_GRID__"};
        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
}
