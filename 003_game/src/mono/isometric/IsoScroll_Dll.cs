/*
 * Draws a flat, repeating texture on the XZ plane that scrolls by speed on every Tick. Initialize
 * scales the transform from pixels to units using the parent IsoCanvas_Dll, builds the mesh, and
 * then builds a material copy that uses the first listed texture. Tick adds speed to posOffset and
 * rebuilds the mesh only when the resulting position has changed. The mesh is always four quads
 * that together fill size, split at the point where the scrolled texture window wraps around.
 */
using System.Collections.Generic;
using UnityEngine;
using pure.assetdb;
using pure.utils.material;
using pure.utils.mathTools;
using pure.refactor;

namespace game.mono.isometric
{
    public abstract class IsoScroll_Dll : IsoGraphics
    {
        /// <summary>
        /// Pixels added to posOffset on each Tick call, not per second.
        /// </summary>
        public Vector2 speed = Vector2.zero;
        public Vector2 size = new Vector2(100, 100);
        public Vector2 startOffset = Vector2.zero;


        private List<Vector3> _vertics = new List<Vector3>();
        private List<Vector2> _uvs = new List<Vector2>();
        private List<int> _indics = new List<int>();

        private MeshFilter _filter;
        private MeshRenderer _renderer;
        private Material _material;
        private Mesh _mesh;
        private IsoCanvas_Dll _canvas;

        private Asset_Texture _asset;
        private Texture2D _texture;
        /// <summary>
        /// Accumulated scroll in pixels; it keeps growing, and only the wrapped value reaches the
        /// mesh.
        /// </summary>
        public Vector2 posOffset = Vector2.zero;

        /// <summary>
        /// Position the mesh was last built for; it stays zero until the first Tick, so Initialize
        /// builds the mesh with no offset.
        /// </summary>
        private Vector2 _uvpos;


        protected void OnEnable()
        {
        }

        protected void Awake()
        {
            _filter = GetComponent<MeshFilter>();
            _renderer = GetComponent<MeshRenderer>();
        }


        private void rebuild()
        {
            if (!_canvas)
                _canvas = GetComponentInParent<IsoCanvas_Dll>();

            if (_canvas)
            {
                // Mesh vertices are in pixels, so with pixelPerUnits 100 a 100-pixel quad becomes
                // one unit wide. Y stays 1 because the mesh is flat.
                Vector3 ls = Vector3.one / _canvas.pixelPerUnits;
                ls.y = 1;
                transform.localScale = ls;
            }
        }

        private void build_mesh()
        {
            if (!_mesh)
                _mesh = new Mesh();


            make_mesh();

            if (!_filter)
                _filter = GetComponent<MeshFilter>();

            if (_filter)
                _filter.mesh = _mesh;
        }

        private void build_material()
        {
            // The copy is made once so that SetupMaterial and the texture assignment do not alter
            // the shared base material.
            if (!_material)
                _material = new Material(material);

            var shader = SelectShader();
            _material.shader = shader;

            SetupMaterial(_material);

            if (texture && texture.textures != null && texture.textures.Length != 0)
                load_texture(texture.textures[0]);

            _material.SetTexture(ShaderProperty.MainTex, _texture);

            if (!_renderer)
                _renderer = GetComponent<MeshRenderer>();

            if (_renderer)
                _renderer.material = _material;
        }

        private void load_texture(string url)
        {
            // The texture loads only once, and later builds reuse the cached one.
            if (_texture)
                return;

            read_assetbundle(url);
        }

        private void read_assetbundle(string url)
        {
            _asset = AssetDB.instance.SelectOne<Asset_Texture>(AssetType.Texture, url);
            // The texture is taken from the result of Read at once; if no asset matches url,
            // _texture stays null.
            _texture = _asset?.Read(AssetLife.RemoveImmediatorly).asset as Texture2D;
        }

        internal protected override void Initialize(Rect area)
        {
            rebuild();
            build_mesh();
            build_material();
        }

        internal protected override void Tick(Rect area)
        {
            update_uvs();
        }

        private void update_uvs()
        {
            posOffset += speed;

            Vector2 pos = startOffset + posOffset;
            // Skips the rebuild when nothing has moved, for example when speed is zero.
            if (pos == _uvpos)
                return;

            _uvpos = pos;
            make_mesh();
        }


        private void make_mesh()
        {
            // Fraction of the texture the quad shows: a size of 100 on a 200-pixel texture gives
            // 0.5.
            float uvWidth = size.x / texture.width;
            float uvHeight = size.y / texture.height;

            Vector4 uvRect = default;
            // Wraps the offset into [0, uvWidth), so only that part of the texture is sampled.
            // With a texture width of 200 and _uvpos.x of 40, x is 0.2 and z becomes 0.7, which is
            // past the 0.5 limit; the quads below split at that seam.
            uvRect.x = Mathf.Repeat(_uvpos.x / texture.width, uvWidth);
            uvRect.y = Mathf.Repeat(_uvpos.y / texture.height, uvHeight);

            if (uvRect.x < 0)
                uvRect.x += uvWidth;

            if (uvRect.y < 0)
                uvRect.y += uvHeight;


            uvRect.z = uvRect.x + uvWidth;
            uvRect.w = uvRect.y + uvHeight;

            _vertics.Clear();
            _uvs.Clear();
            _indics.Clear();

            // Always produces four quads, 16 vertices and 24 indices; a quad with nothing to show
            // gets zero area, as d1 and d3 do when uv.x is 0.
            draw_d0(uvRect);
            draw_d1(uvRect);
            draw_d2(uvRect);
            draw_d3(uvRect);

            _mesh.Clear(false);
            _mesh.SetVertices(_vertics);
            _mesh.SetUVs(0, _uvs);
            _mesh.SetIndices(_indics.ToArray(), MeshTopology.Triangles, 0, true);
            _mesh.RecalculateNormals();
        }

        /// <summary>
        /// vert and uv hold min x, min y, max x and max y; vertices lie at height 0 with vert.y and
        /// vert.w along Z, and both triangles wind the same way.
        /// </summary>
        private void add_quad(Vector4 vert, Vector4 uv)
        {
            int start = _vertics.Count;

            _vertics.Add(new Vector3(vert.x, 0, vert.y));
            _vertics.Add(new Vector3(vert.z, 0, vert.y));
            _vertics.Add(new Vector3(vert.z, 0, vert.w));
            _vertics.Add(new Vector3(vert.x, 0, vert.w));

            _uvs.Add(new Vector2(uv.x, uv.y));
            _uvs.Add(new Vector2(uv.z, uv.y));
            _uvs.Add(new Vector2(uv.z, uv.w));
            _uvs.Add(new Vector2(uv.x, uv.w));

            _indics.Add(start);
            _indics.Add(start + 2);
            _indics.Add(start + 1);

            _indics.Add(start);
            _indics.Add(start + 3);
            _indics.Add(start + 2);
        }

        /// <summary>
        /// The part before the seam, placed at the origin; in the example, uv 0.2 to 0.5 fills x 0
        /// to 60.
        /// </summary>
        private void draw_d0(Vector4 uv)
        {
            float uvWidth = size.x / texture.width;
            float uvHeight = size.y / texture.height;

            if (uv.z > uvWidth)
                uv.z = uvWidth;

            if (uv.w > uvHeight)
                uv.w = uvHeight;

            Vector4 vert = new Vector4
            {
                x = 0, y = 0, z = (uv.z - uv.x) * texture.width, w = (uv.w - uv.y) * texture.height
            };


            add_quad(vert, uv);
        }


        /// <summary>
        /// The part past the seam in X, filled from the start of the texture; in the example, uv 0
        /// to 0.2 lands at x 60 to 100.
        /// </summary>
        private void draw_d1(Vector4 uv)
        {
            float uvHeight = size.y / texture.height;

            if (uv.w > uvHeight)
                uv.w = uvHeight;


            Vector4 vert = new Vector4
            {
                x = size.x - (uv.x * texture.width), y = 0, z = size.x, w = (uv.w - uv.y) * texture.height
            };

            uv.z = uv.x;
            uv.x = 0;

            add_quad(vert, uv);
        }

        /// <summary>
        /// Same as d1 but for the seam in Y: the first uv.y of the texture fills the strip that
        /// ends at size.y.
        /// </summary>
        private void draw_d2(Vector4 uv)
        {
            float uvWidth = size.x / texture.width;

            if (uv.z > uvWidth)
                uv.z = uvWidth;


            Vector4 vert = new Vector4
            {
                x = 0, y = size.y - (uv.y * texture.height), z = (uv.z - uv.x) * texture.width, w = size.y
            };

            uv.w = uv.y;
            uv.y = 0;

            add_quad(vert, uv);
        }


        private void draw_d3(Vector4 uv)
        {
            // The corner past both seams; z and w work out to size.x and size.y because the
            // unclamped rect spans exactly uvWidth and uvHeight.
            Vector4 vert = new Vector4
            {
                x = size.x - (uv.x * texture.width),
                y = size.y - (uv.y * texture.height),
                z = (uv.z - uv.x) * texture.width,
                w = (uv.w - uv.y) * texture.height
            };

            uv.z = uv.x;
            uv.x = 0;
            uv.w = uv.y;
            uv.y = 0;

            add_quad(vert, uv);
        }

        /// <summary>
        /// Releases the mesh, the material copy and the texture asset that this component created.
        /// </summary>
        protected void OnDestroy()
        {
            if (_mesh)
                GameObject.DestroyImmediate(_mesh);

            if (_material)
                GameObject.DestroyImmediate(_material);

            if (_asset != null)
                _asset.DestroyImmediate();
        }
    }
}
