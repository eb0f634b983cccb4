/*
 * Draws a window onto a sprite that can be zoomed and panned. The sprite rect is scaled by zoom,
 * and position minus an anchor-based share of the rect size gives the pan offset. Each vertex gets
 * its UV from its place in the rect plus that offset. Rect and NineGrid draw one quad, and Ellipse
 * draws a ring of numEdge segments whose outline and triangle indices are kept for IMeshMask
 * callers. The material and alpha-split texture follow the sprite, and raycasts never hit the
 * graphic, so clicks pass through.
 */
using System.Collections.Generic;
using pure.ui;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace game.ui
{
    //exclude_code_macro    game
    public abstract class ScrollImage_Dll : Graphic, IImage, ICanvasRaycastFilter, IMeshMask
    {
        [SerializeField] private float _startAngle;
        [SerializeField] ImageShape _shape;
        [SerializeField] private Sprite _sprite;
        bool IImage.enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }
        Transform IMeshMask.transform
        {
            get { return transform; }
        }
        /// <summary>
        /// Outline points of the last ellipse built; null until then and left as they are by Rect
        /// builds.
        /// </summary>
        private Vector3[] _contours;
        /// <summary>
        /// Scale for the sprite rect in OnPopulateMesh: 1 uses it as is, 2 doubles its width and
        /// height and widens the range the offset may pan over.
        /// </summary>
        private float _zoom = 1f;

        public float zoom
        {
            get => _zoom;

            set
            {
                if (!_zoom.Equals(value))
                {
                    _zoom = value;
                    SetVerticesDirty();
                    SetMaterialDirty();
                    SetAllDirty();
                }
            }
        }


        [SerializeField] private int _numEdge = 20;
        public int numEdge
        {
            get => _numEdge;

            set
            {
                // Values below 3 are raised to 3, the fewest edges that still enclose an area.
                value = value < 3 ? 3 : value;
                if (value != _numEdge)
                {
                    _numEdge = value;
                    SetVerticesDirty();
                }
            }
        }

        [SerializeField] private Vector2 _position = Vector2.zero;

        public Vector2 position
        {
            get => _position;

            set
            {
                if (_position != value)
                {
                    _position = value;
                    SetVerticesDirty();
                }
            }
        }

        public float startAngle
        {
            get => _startAngle;

            set
            {
                value = Mathf.Clamp(value, 0, 360f);
                if (!value.Equals(_startAngle))
                {
                    _startAngle = value;
                    SetVerticesDirty();
                }
            }
        }
        
        /// <summary>
        /// Fraction of the rect size taken off position, so (0.5, 0.5) subtracts half the width and
        /// height; as a plain field, changing it does not rebuild the mesh by itself.
        /// </summary>
        public Vector2 anchor = Vector2.zero;


        public ImageShape shape
        {
            get => _shape;

            set
            {
                if (_shape != value)
                {
                    _shape = value;
                    SetVerticesDirty();
                }
            }
        }

        public Sprite sprite
        {
            get => _sprite;

            set
            {
                if (_sprite != value)
                {
                    _sprite = value;
                    SetMaterialDirty();
                    SetVerticesDirty();
                }
            }
        }

        public Sprite overrideSprite { get; set; }

        public override Material material
        {
            get
            {
                // An explicit material wins, then the ETC1 material when the sprite has an
                // alpha-split texture, then the default.
                if (m_Material != null)
                {
                    return m_Material;
                }

                if (_sprite != null &&
                    _sprite.associatedAlphaSplitTexture != null)
                {
                    return Image.defaultETC1GraphicMaterial;
                }

                return defaultMaterial;
            }

            set { base.material = value; }
        }

        public override Texture mainTexture
        {
            // Falls back to the white texture, though OnPopulateMesh draws nothing without a
            // sprite.
            get { return _sprite == null ? s_WhiteTexture : _sprite.texture; }
        }

        /// <summary>
        /// Triangle indices of the last ellipse, paired with _contours and returned by
        /// GetTriangles.
        /// </summary>
        List<int> _triangles = new List<int>();

        public void GetVertics(List<Vector3> contours)
        {
            // Adds nothing if no ellipse has been built yet.
            if (_contours != null)
            {
                contours.AddRange(_contours);
            }
        }

        public void GetTriangles(List<int> to)
        {
            to.AddRange(_triangles);
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            // The mesh is cleared first, so a missing sprite leaves the graphic empty.
            toFill.Clear();
            if (!_sprite)
            {
                return;
            }

            Rect transformRect = GetPixelAdjustedRect();
            Vector4 r = new Vector4(transformRect.x, transformRect.y, transformRect.xMax, transformRect.yMax);

            var uvR = UnityEngine.Sprites.DataUtility.GetOuterUV(sprite);
            Rect imageRect = sprite.rect;
            // Only the size is scaled; the sprite rect's x and y stay as they were.
            imageRect.size *= _zoom;

            var baked = new Rect(uvR.x, uvR.y, uvR.z - uvR.x, uvR.w - uvR.y);

            var rPos = transformRect.size;
            rPos.x *= anchor.x;
            rPos.y *= anchor.y;
            // Example: with a 100×100 rect, anchor (0.5, 0.5) and position (30, 30), rPos is (50,
            // 50) and offset is (-20, -20).
            var offset = (Vector3) (_position - rPos);

            // Clamping keeps the window inside the zoomed sprite rect: the offset above clamps to
            // (0, 0), and with a 200×200 sprite rect at 0,0 an offset of (150, 70) has x clamped
            // to 200 − 100 = 100 while y stays 70.
            if (offset.x < 0) offset.x = 0;
            if (offset.x > imageRect.xMax - transformRect.width) offset.x = imageRect.xMax - transformRect.width;
            if (offset.y < 0) offset.y = 0;
            if (offset.y > imageRect.yMax - transformRect.height) offset.y = imageRect.yMax - transformRect.height;

            switch (shape)
            {
                case ImageShape.Rect:
                // NineGrid is drawn the same as Rect, as one quad with no border slicing.
                case ImageShape.NineGrid:
                {
                    // Buffers from VectorMath, overwritten on every rebuild; corners go
                    // bottom-left, top-left, top-right, bottom-right.
                    Vector3[] verts = VectorMath.verts;
                    UIVertex[] vertex = VectorMath.vertex;
                    verts[0] = new Vector3(r.x, r.y);
                    verts[1] = new Vector3(r.x, r.w);
                    verts[2] = new Vector3(r.z, r.w);
                    verts[3] = new Vector3(r.z, r.y);
                    for (var i = 0; i < 4; ++i)
                    {
                        vertex[i].position = verts[i];
                        vertex[i].uv0 = calculate_uv(transformRect, offset, verts[i], imageRect, baked);
                        vertex[i].color = color;
                    }

                    toFill.AddUIVertexQuad(vertex);
                    break;
                }

                case ImageShape.Round:
                {
                    // With numEdge 20 each step is 18 degrees, and the loop adds 21 vertices, so
                    // the last one lands on the first, a full turn (2π) past startAngle.
                    var everyRad = Mathf.PI * 2f / numEdge;
                    var center = (transformRect.position + (transformRect.size * 0.5f));
                    // The radius is half the longer side, so the points form a circle that reaches
                    // the rect's edges along that side and extends past the shorter one.
                    var lg = transformRect.width > transformRect.height ? transformRect.width : transformRect.height;
                    lg *= 0.5f;
                    _contours = new Vector3[numEdge + 1];
                    _triangles.Clear();
                    for (int i = 0; i <= numEdge; i++)
                    {
                        var rad = everyRad * i + _startAngle * Mathf.Deg2Rad;
                        var cos = Mathf.Cos(rad);
                        var sin = Mathf.Sin(rad);
                        Vector3 pos = new Vector3(center.x + (cos * lg), center.y + (sin * lg), 0);
                        var uv = calculate_uv(transformRect, offset, pos, imageRect, baked);
                        toFill.AddVert(pos, color, uv);
                        if (i >= 1)
                        {
                            // Triangles fan out from vertex 0, the first outline point, and each
                            // index triple is copied into _triangles for GetTriangles.
                            toFill.AddTriangle(0, i, i - 1);
                            _triangles.Add(0);
                            _triangles.Add(i);
                            _triangles.Add(i - 1);
                        }

                        _contours[i] = pos;
                    }

                    // Joins the closing vertex back to the ring's second point.
                    toFill.AddTriangle(0, numEdge, 1);
                    _triangles.Add(0);
                    _triangles.Add(numEdge);
                    _triangles.Add(1);
                    break;
                }
            }
        }

        private static Vector2 calculate_uv(Rect transformRect, Vector3 offset, Vector3 pos, Rect imageRect, Rect uvR)
        {
            // The vertex is made relative to the rect's bottom-left corner and shifted by the pan
            // offset before GraphicTools.TransferUV maps it with the zoomed sprite rect and the
            // sprite's outer UV rect.
            pos = new Vector3(pos.x - transformRect.x, pos.y - transformRect.y) + offset;
            return GraphicTools.TransferUV(pos, imageRect, uvR);
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // Always false, so raycasts never hit this graphic and clicks reach whatever lies
            // behind it.
            return false;
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            // Without a sprite, any alpha texture left from an earlier sprite is cleared.
            if (!sprite)
            {
                canvasRenderer.SetAlphaTexture(null);
                return;
            }

            var texture = sprite.associatedAlphaSplitTexture;
            // A sprite without an alpha-split texture leaves the renderer's alpha texture as it
            // was.
            if (!texture)
            {
                return;
            }

            canvasRenderer.SetAlphaTexture(texture);
        }
    }
}
