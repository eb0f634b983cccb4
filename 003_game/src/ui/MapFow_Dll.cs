/*
 * Renders the minimap's fog of war. A render texture sized from the current map sprite is filled
 * by FowEffect_Dll.RenderMinimap on enable and on every tick. It is drawn on the image through a
 * material made from renderShader with the configured blend modes. The map sprite is bound as a
 * mask, and its UVs go into the quad's second UV channel so the mask lines up with the sprite. A
 * new map sprite rebuilds the texture, and disabling destroys both the texture and the material.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Sprites;
using UnityEngine.UI;

using pure.ui;
using pure.ticker;
using pure.utils.mathTools;
using pure.utils.material;
using game.cam;
using game.manager;
using game.mono.fow;

namespace game.ui
{
    public abstract class MapFow_Dll : UIBehaviour, IMapControl, ITicker, IMeshModifier
    {
        public Shader renderShader;

        public float textureRatio = 1f;

        public BlendMode src = BlendMode.SrcAlpha;

        public BlendMode dest = BlendMode.OneMinusSrcAlpha;
        RenderTexture _renderTexture;

        [SerializeField] MapControl_Dll _control;
        Sprite _mapSprite;
        [SerializeField] PImage_Dll _image;
        Material _material;

        protected override void OnEnable()
        {
            if (!_control)
                _control = GetComponentInParent<MapControl_Dll>();
            if (!_image)
                _image = GetComponent<PImage_Dll>();

            _image.forceRebuild = true;
            // The material is built once per enable; OnDisable destroys it and clears the field,
            // so the next enable creates it again.
            if (!_material)
            {
                _material = new Material(renderShader) { name = "__MapFowRenderMat__" };
                _material.SetInt(ShaderProperty.Source, (int)src);
                _material.SetInt(ShaderProperty.Dest, (int)dest);
            }
            ensure_sprite();
            FowEffect_Dll.RenderMinimap(_renderTexture);
            _image.material = _material;
        }

        public void Tick(double now)
        {
            if (!isActiveAndEnabled) return;
            ensure_sprite();
            if (_renderTexture)
                FowEffect_Dll.RenderMinimap(_renderTexture);
        }

        void ensure_sprite()
        {
            var c = SceneCenter.camCtrl;
            if (c == null) return;
            var sprite = c.GetMap();
            // Compared by reference, so only a different sprite instance rebuilds the texture.
            if (sprite != _mapSprite)
            {
                _mapSprite = sprite;
                reset_texture();
            }
        }

        void reset_texture()
        {
            if (_renderTexture)
                UnityEngine.Object.Destroy(_renderTexture);
            if (!_mapSprite) return;
            var rect = _mapSprite.rect;
            // Sizes are truncated: a 512x256 sprite with ratio 0.5 gives 256x128.
            int w = (int)(rect.width * textureRatio), h = (int)(rect.height * textureRatio);
            RenderTextureFormat format;
            // Prefers half-float precision and falls back to ARGB32 where the platform lacks it.
            if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf)) format = RenderTextureFormat.ARGBHalf;
            else format = RenderTextureFormat.ARGB32;
            _renderTexture = new RenderTexture(w, h, 0, format) { name = "__MINI_MAP_RENDER_TEXTURE__" };
            if (_material)
            {
                _material.SetTexture("_MainTex", _renderTexture);
                _material.DisableKeyword("SPRITE_ETC1");
                _material.SetTexture("_Mask", _mapSprite.texture);
                // A sprite with a separate alpha texture turns on MASK_ETC1 so the shader reads
                // alpha from _AlphaMask.
                if (_mapSprite.associatedAlphaSplitTexture)
                {
                    _material.EnableKeyword("MASK_ETC1");
                    _material.SetTexture("_AlphaMask", _mapSprite.associatedAlphaSplitTexture);
                }
                else
                {
                    _material.DisableKeyword("MASK_ETC1");
                    _material.SetTexture("_AlphaMask", null);
                }
            }
            // Marks the material dirty so the image picks up the new textures.
            _image.SetMaterialDirty();
        }

        protected override void OnDisable()
        {
            if (_renderTexture)
                UnityEngine.Object.Destroy(_renderTexture);
            if (_image)
                _image.material = null;
            if (_material)
                UnityEngine.Object.Destroy(_material);
            _renderTexture = null;
            _mapSprite = null;
            _material = null;
        }

        public void ModifyMesh(Mesh mesh)
        {
            // Wraps the mesh in a VertexHelper, edits it through the VertexHelper overload, then
            // writes the result back.
            using (var vh = new VertexHelper(mesh))
            {
                ModifyMesh(vh);
                vh.FillMesh(mesh);
            }
        }

        public void ModifyMesh(VertexHelper verts)
        {
            // Only a simple four-vertex quad is handled; any other mesh is logged and left
            // unchanged.
            if (verts.currentVertCount != 4)
            {
                Debug.Log(string.Format("Modify Mesh Error: vercount={0}", verts.currentVertCount));
                return;
            }
            if (!_mapSprite) return;
            var uv = VectorMath.uvs;
            var outer = DataUtility.GetOuterUV(_mapSprite);
            // GetOuterUV returns (left, bottom, right, top). The corners are set in quad order
            // bottom-left, top-left, top-right, bottom-right to match the vertices.
            uv[0] = new Vector2(outer.x, outer.y);
            uv[1] = new  Vector2(outer.x, outer.w);
            uv[2] = new Vector2(outer.z, outer.w);
            uv[3] = new Vector2(outer.z, outer.y);
            var vert = new UIVertex();
            for (int i = 0; i < 4; i++)
            {
                verts.PopulateUIVertex(ref vert, i);
                vert.uv1 = uv[i];
                verts.SetUIVertex(vert, i);
            }
        }

        public Vector2 offset { get;set; }
        public float cameraRotate { get; set; }
        public void OnSceneChange()
        {
        }
    }
}
