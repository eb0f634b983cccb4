/*
 * Clips an Image's quad against a polygon from an IMeshMask found among its parents, and replaces
 * the Image's mesh with the triangulated overlap. Tick, driven by a SimpleTicker_Dll found in the
 * parents, watches this object's local transform. When it changes, Tick sets _isDirty and asks the
 * Image to rebuild. The rebuild calls ModifyMesh(VertexHelper), which runs UpdateMesh and pushes
 * the cached vertex and index lists. While _isDirty is false those cached lists are reused
 * unchanged, so anything that changes the mask outline must also mark the mesh dirty.
 */
using System.Collections.Generic;
using pure.ticker;
using pure.ui;
using pure.scene;
using pure.utils.memory;
using pure.utils.polygen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace game.ui
{
    public abstract class MeshMaskModifier_Dll : UIBehaviour
        , IMeshModifier
        , ITicker
    {
        /// <summary>
        /// Cached output of UpdateMesh, kept between rebuilds so that an unchanged transform reuses
        /// the last clipped mesh.
        /// </summary>
        private List<UIVertex> _uvVertices = new List<UIVertex>();
        private List<int> _triangles = new List<int>();
        /// <summary>
        /// Starts true so the first rebuild after creation computes the mesh.
        /// </summary>
        private bool _isDirty = true;

        IMeshMask _mask;
        RectTransform _rectTransform;
        Image _image;

        Vector3 _localPosition;
        Quaternion _localRotate;
        Vector3 _localScale;
        SimpleTicker_Dll _ticker;
        protected override void OnEnable()
        {
            base.OnEnable();

            if (null == _mask)
                _mask = GetComponentInParent<IMeshMask>();

            if (!_rectTransform)
                _rectTransform = GetComponent<RectTransform>();

            if (!_image)
                _image = GetComponent<Image>();

            _isDirty = true;

            // The ticker is looked up again on every enable, and OnDisable removes this object, so
            // it is registered only while enabled.
            _ticker = GetComponentInParent<SimpleTicker_Dll>();
            if (_ticker)
                _ticker.Add(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (_ticker)
                _ticker.Remove(this);
        }

        public void ModifyMesh(Mesh mesh)
        {
            // Wraps the Mesh in a VertexHelper so the same clipping path fills it.
            using (var vh = new VertexHelper(mesh))
            {
                ModifyMesh(vh);
                vh.FillMesh(mesh);
            }
        }

        public void Tick(double now)
        {
            if (!isActiveAndEnabled || !_image)
                return;

            var localPos = transform.localPosition;
            var localRotate = transform.localRotation;
            var localScale = transform.localScale;

            // Only changes to this object's own local position, rotation or scale are detected;
            // Unity's == on Vector3 and Quaternion is approximate, so tiny changes do not count.
            if (localPos != _localPosition || localRotate != _localRotate || localScale != _localScale)
            {
                _localPosition = localPos;
                _localRotate = localRotate;
                _localScale = localScale;
                _isDirty = true;
                _image.SetVerticesDirty();
            }
        }

        public void ModifyMesh(VertexHelper vh)
        {
            // Without a mask, the Image's own mesh is left untouched.
            if (null == _mask)
                return;

            // The vertices the Image produced are discarded and replaced wholesale by the clipped
            // polygon.
            vh.Clear();

            UpdateMesh();

            vh.AddUIVertexStream(_uvVertices, _triangles);
        }

        void UpdateMesh()
        {
            // Returning here leaves the previous _uvVertices and _triangles in place for
            // ModifyMesh to reuse.
            if (!_isDirty || !_image)
                return;

            _isDirty = false;
            _uvVertices.Clear();

            // Each pooled wrapper is disposed when the block ends, so results are copied into
            // _uvVertices before leaving it.
            using (RecycleListVO<Vector3> vv = default(RecycleListVO<Vector3>))
            using (RecycleListVO<Vector2> _boundaryVertices = default(RecycleListVO<Vector2>))
            using (RecycleListVO<Vector2> _targetPolygen = default(RecycleListVO<Vector2>))
            using (RecycleListVO<Vector2> _cross_points_vertices = default(RecycleListVO<Vector2>))
            {
                var vertices = vv.list;
                _mask.GetVertics(vertices);

                if (vertices.Count == 0)
                {
                    _triangles.Clear();
                    return;
                }

                var boundaryVertices = _cross_points_vertices.list;
                var targetPolygen = _targetPolygen.list;
                var cross_points_vertices = _boundaryVertices.list;

                // The rect is relative to the pivot, so a 100x50 rect with pivot (0.5,0.5) has
                // corners from (-50,-25) to (50,25).
                var rect = _rectTransform.rect;
                boundaryVertices.Add(new Vector2(rect.xMin, rect.yMin));
                boundaryVertices.Add(new Vector2(rect.xMin, rect.yMax));
                boundaryVertices.Add(new Vector2(rect.xMax, rect.yMax));
                boundaryVertices.Add(new Vector2(rect.xMax, rect.yMin));

                for (int i = 0; i < vertices.Count; i++)
                {
                    var p = vertices[i];
                    // Maps each mask point from the mask's local space, through world space, into
                    // this object's local space, so both polygons share the rect's coordinates.
                    p = transform.InverseTransformPoint(_mask.transform.TransformPoint(p));
                    targetPolygen.Add(new Vector2(p.x, p.y));
                }

                var polygen = targetPolygen;

                // When Overlap returns true, cross_points_vertices holds the polygon that is
                // triangulated and emitted; otherwise nothing is drawn.
                if (PolygenUtils.Overlap(targetPolygen, boundaryVertices, cross_points_vertices))
                {
                    // A ring whose last point repeats the first is opened before triangulation.
                    if (cross_points_vertices[0] == cross_points_vertices[cross_points_vertices.Count - 1])
                        cross_points_vertices.RemoveAt(cross_points_vertices.Count - 1);

                    var cdt = new MeshTrianglator(cross_points_vertices);
                    cdt.Triangulate(_triangles);
                    polygen = cross_points_vertices;
                }
                else
                {
                    _triangles.Clear();
                    // Emptying polygen makes the vertex loop below skip, so the mesh ends up
                    // empty.
                    polygen.Clear();
                }

                if (_triangles.Count > 0 && polygen.Count > 0)
                {
                    var pivot = _rectTransform.pivot;
                    var width = rect.width;
                    var height = rect.height;
                    // Without an override sprite the UV rect is all zeros, so every vertex gets UV
                    // (0,0).
                    var uvRect = null != _image.overrideSprite
                        ? UnityEngine.Sprites.DataUtility.GetInnerUV(_image.overrideSprite)
                        : Vector4.zero;

                    var uvWidth = uvRect.z - uvRect.x;
                    var uvHeight = uvRect.w - uvRect.y;

                    // Maps the rect linearly onto the sprite's inner UV rect. With inner UV
                    // (0,0,1,1), a 100x50 rect and pivot (0.5,0.5), rWidth is 0.01, rHeight is
                    // 0.02, and cx and cy are 0.5. Position (-50,-25) then gets UV (0,0) and
                    // (50,25) gets (1,1).
                    var rWidth = uvWidth / width;
                    var rHeight = uvHeight / height;

                    var cx = uvRect.x + uvWidth * pivot.x;
                    var cy = uvRect.y + uvHeight * pivot.y;

                    for (int i = 0; i < polygen.Count; i++)
                    {
                        var p = polygen[i];
                        UIVertex v = new UIVertex()
                        {
                            color = _image.color,
                            position = p,
                        };

                        v.uv0 = new Vector2(v.position.x * rWidth + cx, v.position.y * rHeight + cy);
                        _uvVertices.Add(v);
                    }
                }
            }
        }
    }
}
