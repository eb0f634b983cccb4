/*
 * Builds a static mesh for a shader-driven particle volume: count cubed cells in a box of the
 * given size, each one quad. All four vertices of a quad sit at the cell position and differ only
 * by UV. The triangles are degenerate as built, so any visible size must come from the material's
 * shader, which receives the box size and cell count in _Gap. The mesh is made once in Start, and
 * Update keeps the box centered on the scene's follow target when that target is an IModelEntity.
 */
using UnityEngine;

namespace game.mono.fx
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public abstract class ShaderParticle_Dll : MonoBehaviour
    {

        Mesh _mesh;
        #region editor params

        public Material material;
        #endregion
        
        #region math
        /// <summary>
        /// pack vertex data to mesh
        /// </summary>
        /// <returns></returns>
        Mesh generate_mesh()
        {
            Mesh m = new Mesh();
            m.name = name + "_particls";

            int c = count * count * count;
            // 16-bit indices reach vertex 65535; count 25 gives 62500 vertices and fits, while
            // count 26 gives 70304 and switches to 32-bit indices.
            if (c * 4 > 65535)
                m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

            Vector3[] vertexs = new Vector3[c * 4];
            Vector2[] uvs = new Vector2[c * 4];
            int[] indics = new int[c * 6];

            var left = -size * 0.5f;
            // Cells run from -size/2 in steps of size/count; with size 16 and count 10, x goes
            // from -8 to 6.4.
            var step = new Vector3(size.x / count, size.y / count, size.z / count);
            for (int i = 0; i < count; ++i)
                for (int j = 0; j < count; ++j)
                    for (int k = 0; k < count; ++k)
                    {
                        // Flat cell index with k varying fastest; k maps to x, j to y and i to z.
                        var idx = i * count * count + j * count + k;

                        var pos = new Vector3(left.x + step.x * k, left.y + step.y * j, left.z + step.z * i);

                        for (int n = 0; n < 4; ++n)
                            vertexs[idx * 4 + n] = pos;

                        uvs[idx * 4].Set(0, 0);
                        uvs[idx * 4 + 1].Set(0, 1);
                        uvs[idx * 4 + 2].Set(1, 1);
                        uvs[idx * 4 + 3].Set(1, 0);

                        // Triangles 0,1,2 and 2,3,0 cover the quad in UV corner order.
                        indics[idx * 6 + 0] = idx * 4;
                        indics[idx * 6 + 1] = idx * 4 + 1;
                        indics[idx * 6 + 2] = idx * 4 + 2;
                        indics[idx * 6 + 3] = idx * 4 + 2;
                        indics[idx * 6 + 4] = idx * 4 + 3;
                        indics[idx * 6 + 5] = idx * 4 + 0;
                    }

            m.vertices = vertexs;
            m.uv = uvs;
            m.SetIndices(indics, MeshTopology.Triangles, 0, false);
            // Explicit bounds covering the whole box, used for culling.
            m.bounds = new Bounds(Vector3.zero, size);

            return m;
        }
        protected void Start()
        {
            setup();
        }

        void setup()
        {
            // Setup runs only from Start, so later changes to count or size do not rebuild the
            // mesh.
            GetComponent<MeshFilter>().sharedMesh = _mesh = generate_mesh();
            GetComponent<MeshRenderer>().sharedMaterial = material;
            Vector4 param = size;
            // w carries the particle count and xyz the box size.
            param.w = count * count * count;
            material.SetVector("_Gap", param);
        }

        void kill_mesh()
        {
            if (_mesh)
            {
                Object.DestroyImmediate(_mesh);
            }
            _mesh = null;
        }

        protected void OnDestroy()
        {
            kill_mesh();
        }
        #endregion

        [UnityEngine.Range(1,30)]
        public int count = 10;
        public Vector3 size = new Vector3(16, 16, 16);

        protected void Update()
        {
            var target = game.manager.SceneCenter.followTarget as game.ai.entity.IModelEntity;
            if (target == null)
                return;

            transform.position = target.position;
        }
    }
}
