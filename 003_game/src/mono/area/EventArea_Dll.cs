/*
 * Describes a polygon area on the ground plane, made of contour vertices, index triangles and a 2D
 * bounds rect in world x/z. It reports whether the area is visible to the main camera, cached per
 * frame, and whether a point or circle lies inside. From the same data it builds meshes, random
 * positions, the vertex average and an expanded outline. The 3D box and the 2D contours are built
 * once on first use and never refreshed; the cached mesh is rebuilt after a disable.
 */
using System;
using game.manager;
using game.physic;
using pure.assetdb;
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using pure.utils.polygen;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Plane = UnityEngine.Plane;
using Random = System.Random;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace game.mono.area
{
    [DisallowMultipleComponent]
    public abstract class EventArea_Dll : MonoBehaviour
    {
        /// <summary>
        /// Polygon vertices; triangles hold indices into this array.
        /// </summary>
        public Vertex[] contours = new Vertex[0];
        public Triangle[] triangles = new Triangle[0];
        /// <summary>
        /// A 2D rect in world x/z, used as a quick reject and as the UV frame.
        /// </summary>
        public Rect bounds = Rect.zero;
        public int id;
        private Mesh _mesh;


        /// <summary>
        /// Visibility is computed at most once per frame and reused by later calls in the same
        /// frame.
        /// </summary>
        public bool InCamera()
        {
            var frame = Time.frameCount;
            if (frame != _frame)
            {
                _inCam = detect_camera();
                _frame = frame;
            }
            return _inCam;
        }

        private Plane[] _planes = new Plane[6];
        private int _frame;
        private bool _inCam;
        private Bounds _box;
        private bool _boxOk;
        private Vector2[] _contours2D;

        private Bounds box
        {
            get
            {
                // The axis-aligned box around the contours is computed once; for contours spanning
                // x from 0 to 4, the center x is 2 and the size is 4.
                if (!_boxOk)
                {
                    _boxOk = true;
                    var _min = Vector3.one * 1e+07f;
                    var _max = Vector3.one * -1e+07f;
                    foreach (var o in contours)
                    {
                        var v = o.ToVec();
                        for (var k = 0; k < 3; k++)
                        {
                            _min[k] = Mathf.Min(_min[k], v[k]);
                            _max[k] = Mathf.Max(_max[k], v[k]);
                        }
                    }
                    _box = new Bounds(_min + (_max - _min)*.5f, _max - _min);
                }
                return _box;
            }
        }

        private bool detect_camera()
        {
            var cam = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.main;
            if (!cam) return false;
            // Orthographic cameras project the four corners of bounds, at height 0, into viewport
            // space; the rectangle around them must overlap the unit viewport.
            if (cam.orthographic)
            {
                var vertices = pure.utils.mathTools.VectorMath.verts;
                vertices[0] = cam.WorldToViewportPoint(new Vector3(bounds.x, 0, bounds.y));
                vertices[1] = cam.WorldToViewportPoint(new Vector3(bounds.x, 0, bounds.yMax));
                vertices[2] = cam.WorldToViewportPoint(new Vector3(bounds.xMax, 0, bounds.yMax));
                vertices[3] = cam.WorldToViewportPoint(new Vector3(bounds.xMax, 0, bounds.y));
                return pure.utils.mathTools.RectMath2F.CaculateBoundary(vertices).Overlaps(new Rect(0, 0, 1, 1));
            }
            // Perspective cameras test the cached 3D box against the frustum planes, reusing the
            // _planes array.
            GeometryUtility.CalculateFrustumPlanes(cam, _planes);
            return GeometryUtility.TestPlanesAABB(_planes, box);
        }

        public bool InRange(IMovable m)
        {
            if (m == null) return false;
            return InRange(m.position);
        }

        public bool InRange(Vector3 p)
        {
            // Bounds rejects far points before the per-triangle test; a point inside any triangle
            // counts as inside.
            if (!bounds.Contains(p.ToVec2())) return false;
            if (_contours2D == null)
            {
                _contours2D = new Vector2[contours.Length];
                for (var i = 0; i < _contours2D.Length; i++)
                {
                    _contours2D[i] = contours[i].ToVec2();
                }
            }
            for (var i = 0; i < triangles.Length; i++)
            {
                var tri = triangles[i];
                if (PolygenUtils.InsideTriangle(contours, p.ToVec2(), tri.a, tri.b, tri.c))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 该方法并不是很精确, 有误差.
        /// </summary>
        public bool InRange(Vector3 pos, float radius)
        {
            // A point outside the polygon still counts when an edge lies closer than radius;
            // bounds grown by radius rejects far points first.
            if (InRange(pos))
                return true;
            var bo = bounds.Extend(radius, radius);
            var p = pos.ToVec2();
            if (!bo.Contains(p))
                return false;

            var count = contours.Length;
            var j = count - 1;
            // j trails i by one and wraps around, so 3 contours give the edges 2-0, 0-1 and 1-2.
            for (var i = 0; i < count; j = i++)
            {
                var a = contours[j].ToVec2();
                var b = contours[i].ToVec2();
                if (pure.utils.mathTools.VectorMath.DistanceToSegment(p, a, b) < radius)
                    return true;
            }
            return false;
        }

        public Vector3 GetRandomPosition()
        {
            return GetRandomPosition(null);
        }

        public Vector3 GetRandomPosition(Random rand)
        {
            return contours.RandomPosition3(triangles, rand);
        }
        public Vector3 GetCenter()
        {
            Vector3 v;
            v = Vector3.zero;
            for (int i = 0; i < contours.Length; i++)
            {
                var veri = contours[i];
                v += veri.ToVec();
            }
            // A plain average of the vertices, not an area-weighted centroid; the square (0,0,0),
            // (2,0,0), (2,0,2), (0,0,2) gives (1,0,1).
            v /= contours.Length;
            return v;
        }

        public Mesh GetMesh()
        {
            // The cached mesh keeps vertices in the area's own coordinates; OnDisable destroys it,
            // so the next call rebuilds it.
            if (!_mesh)
            {
                _mesh = CreateMesh(null);
            }
            return _mesh;
        }

        /// <summary>
        /// Returns a new, uncached mesh whose vertices are transformed by m44, while the UVs come
        /// from the untransformed positions.
        /// </summary>
        public Mesh GetMesh(Matrix4x4 m44)
        {
            var mesh = new Mesh { name = "__EVENT_AREA_RUNTIME_MESH__" };
            var vers = new Vector3[contours.Length];
            var uvs = new Vector2[contours.Length];
            var pos = bounds.position;
            var len = bounds.size;
            for (var i = 0; i < vers.Length; i++)
            {
                var v = contours[i].ToVec();
                vers[i] = m44.MultiplyPoint(v);
                // UVs map bounds onto 0..1; with bounds at x 10 and width 20, a vertex at x 15
                // gets u 0.25.
                var uv = new Vector2 { x = (v.x - pos.x) / len.x, y = (v.z - pos.y) / len.y };
                uvs[i] = uv;
            }
            mesh.vertices = vers;
            mesh.uv = uvs;
            var triIndex = new int[triangles.Length * 3];
            for (var i = 0; i < triangles.Length; i++)
            {
                triIndex[3 * i] = triangles[i].a;
                triIndex[3 * i + 1] = triangles[i].b;
                triIndex[3 * i + 2] = triangles[i].c;
            }
            mesh.SetIndices(triIndex, MeshTopology.Triangles, 0);
            return mesh;
        }

        /// <summary>
        /// Fills the given mesh after clearing it, or a new mesh; with no contours the mesh is
        /// returned empty.
        /// </summary>
        public Mesh CreateMesh(Mesh tofill = null)
        {
            if (tofill == null)
                tofill = new Mesh { name = "__EVENT_AREA_RUNTIME_MESH__" };
            else
                tofill.Clear();
            
            if (contours.Length == 0)
                return tofill;
            
            var vers = new Vector3[contours.Length];
            var uvs = new Vector2[contours.Length];
            var pos = bounds.position;
            var len = bounds.size;
            for (var i = 0; i < vers.Length; i++)
            {
                var v = contours[i].ToVec();
                vers[i] = v;
                var uv = new Vector2 { x = (v.x - pos.x) / len.x, y = (v.z - pos.y) / len.y };
                uvs[i] = uv;
            }
            tofill.vertices = vers;
            tofill.uv = uvs;
            var triIndex = new int[triangles.Length * 3];
            for (var i = 0; i < triangles.Length; i++)
            {
                triIndex[3 * i] = triangles[i].a;
                triIndex[3 * i + 1] = triangles[i].b;
                triIndex[3 * i + 2] = triangles[i].c;
            }
            tofill.SetIndices(triIndex, MeshTopology.Triangles, 0);
            return tofill;
        }

        /// <summary>
        /// Destroys only the cached mesh; meshes from GetMesh(m44) are not tracked.
        /// </summary>
        protected void OnDisable()
        {
            if (_mesh)
            {
                DestroyImmediate(_mesh);
                _mesh = null;
            }
        }
        public Vector3[] ToVector3Ds()
        {
            var items = new Vector3[contours.Length];
            for (var i = 0; i < items.Length; i++)
            {
                items[i] = contours[i].ToVec();
            }
            return items;
        }

        /// <summary>
        /// Converts the contours to 3D and lets PolygenUtils.Expend offset them by width. Both
        /// scratch lists are disposed at the end of the using block, so the result is copied out
        /// with ToArray first.
        /// </summary>
        public Vector3[] Expend(float width)
        {
            using (var contourScope = new RecycleListVO<Vector3>())
            using (var expandedScope = new RecycleListVO<Vector3>())
            {
                var contour = contourScope.list;
                var expanded = expandedScope.list;
                for (var i = 0; i < contours.Length; i++)
                {
                    contour.Add(contours[i].ToVec());
                }
                PolygenUtils.Expend(contour, expanded, width);
                return expanded.ToArray();
            }
        }
    }
}
