/*
 * Draws a sprite as a grid of small quads, each covering a block of pixels.x by pixels.y sprite
 * pixels. A private material, built from the given shader, receives the textures, the colors, the
 * distance and the ratio. rebuild fills the vertex, UV0, UV1 and index lists whenever _dirty is
 * set. UpdateGeometry always sets it, so every geometry pass regenerates the grid and pushes it to
 * the CanvasRenderer. UpdateMaterial creates or refreshes the material from the sprite, and
 * animated property changes reapply the scalar parameters. The layout size follows the sprite's
 * pixel size divided by pixelsPerUnit.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace pure.ui
{
    [RequireComponent(typeof(CanvasRenderer))]
    [ExecuteInEditMode]
    public abstract class PixelDisperImage_Dll : MaskableGraphic, IImage, IUIElement, ILayoutElement, ICanvasRaycastFilter {

        /// <summary>
        /// x:width,y height
        /// </summary>
        public Vector2 pixels = new Vector2(2.0f, 2.0f);

        /// <summary>
        /// Sent to the shader as _Distance on each update_material.
        /// </summary>
        public Vector2 distance = new Vector2(100, 0);
        /// <summary>
        /// Both colors are multiplied by the Graphic color, then sent as _Color and _DstColor.
        /// </summary>
        public Color beginColor = Color.white;
        public Color endColor = Color.white;

        [SerializeField] private Sprite _sprite;
        public Shader shader;
        public Texture2D mask;
        public Texture2D gradient;

        /// <summary>
        /// Sent to the shader as _Ratio.
        /// </summary>
        [Range(0, 1)] public float ratio;

        public Sprite sprite {
            get { return this._sprite; }
            set {
                if (this._sprite != value) {
                    this._sprite = value;
                    // SetAllDirty refreshes the material and makes rebuild() regenerate the quads.
                    this._dirty = true;
                    this.SetAllDirty();
                }
            }
        }


        public UnityEngine.Sprite overrideSprite { get; set; }

        [SerializeField] private bool _preserveAspect = true;

        public bool preserveAspect {
            get { return this._preserveAspect; }
            set {
                if (this._preserveAspect != value) {
                    this._preserveAspect = value;
                    this._dirty = true;
                    this.SetVerticesDirty();
                }
            }
        }

        /// <summary>
        /// Returns the private material, which stays null until set_material creates it.
        /// Assignments are ignored, including the one inside set_material.
        /// </summary>
        public override Material material {
            get { return this._material; }
            set { }
        }

        public override Texture mainTexture {
            get {
                if (!this.sprite) {
                    // With no sprite, the built-in white texture is used.
                    return s_WhiteTexture;
                }

                return this.sprite.texture;
            }
        }

        /// <summary>
        /// Parallel lists: each grid cell adds four entries to the vertex, UV0 and UV1 lists, and
        /// six indices.
        /// </summary>
        private List<Vector3> _vertices = new List<Vector3>();
        private List<Vector2> _uvs0 = new List<Vector2>();
        private List<Vector2> _uvs1 = new List<Vector2>();
        private List<int> _indices = new List<int>();


        private Material _material;
        private bool _dirty;

        protected override void Awake() {
            base.Awake();
            this._dirty = true;
            // Turns on the extra UV channels on the whole canvas, so the per-cell offsets in UV1
            // reach the shader.
            canvas.additionalShaderChannels =
                AdditionalCanvasShaderChannels.TexCoord1 | AdditionalCanvasShaderChannels.TexCoord2;
        }

        protected override void UpdateGeometry() {
            // Forcing _dirty means every geometry pass rebuilds the grid. An empty grid clears the
            // renderer instead of setting an empty mesh.
            this._dirty = true;
            this.rebuild();
            if (this._vertices.Count > 0) {
                workerMesh.Clear();
                workerMesh.SetVertices(this._vertices);
                workerMesh.SetUVs(0, this._uvs0);
                workerMesh.SetUVs(1, this._uvs1);
                workerMesh.SetIndices(this._indices.ToArray(), MeshTopology.Triangles, 0);
                this.canvasRenderer.SetMesh(workerMesh);
            }
            else {
                this.canvasRenderer.Clear();
            }
        }


        protected override void OnDidApplyAnimationProperties() {
            // Lets animated fields such as ratio or the colors reach the material without
            // rebuilding geometry.
            update_material();
        }

        protected override void OnDestroy() {
            // The material belongs to this component. Destroy is used in play mode and
            // DestroyImmediate in edit mode, where Destroy cannot be used.
            if (this._material) {
                if (Application.isPlaying) {
                    Destroy(this._material);
                }
                else {
                    DestroyImmediate(this._material);
                }

                this._material = null;
            }

            base.OnDestroy();
        }

        private void clear_vertex() {
            this._indices.Clear();
            this._vertices.Clear();
            this._uvs0.Clear();
            this._uvs1.Clear();
        }

        /// <summary>
        /// Only runs when _dirty is set, which Awake, the sprite and preserveAspect setters and
        /// every geometry refresh do.
        /// </summary>
        private void rebuild() {
            if (!this._dirty) {
                return;
            }

            // The lists are cleared first, so every early return below leaves an empty grid.
            this._dirty = false;
            this.clear_vertex();
            if (!this.sprite) {
                return;
            }


            Vector4 uvs = this.sprite ? DataUtility.GetOuterUV(this.sprite) : Vector4.zero;
            Vector4 dimensions = this.get_dimensions(this._preserveAspect);

            // Block sizes are truncated, so a value below 1 gives 0 and nothing is drawn.
            int width = (int) this.pixels.x;
            int height = (int) this.pixels.y;
            if (height == 0 || width == 0) {
                return;
            }

            // The cell counts are truncated, and each cell then stretches to cover the whole
            // sprite. For example, a 100-pixel width with 3-pixel blocks gives 33 columns of about
            // 3.03 pixels each. A sprite narrower than one block gives zero columns and no cells.
            int wc = (int) (this.sprite.rect.width / width);
            int hc = (int) (this.sprite.rect.height / height);
            // 16000 cells means 64000 vertices, under the 65535 limit of 16-bit mesh indices. For
            // example, a 512x512 sprite with 4x4 blocks needs 16384 cells and is rejected, while
            // 5x5 blocks give 102 * 102 = 10404 cells.
            if (wc * hc > 16000) {
                Debug.LogError($"mesh overside :{wc * hc}");
                return;
            }

            // spDis is one cell's size in local units, uvDis is its size in texture UV, and iDis
            // is its size in normalized grid space from 0 to 1.
            Vector2 spDis = new Vector2((dimensions.z - dimensions.x) / wc, (dimensions.w - dimensions.y) / hc);
            Vector2 uvDis = new Vector2((uvs.z - uvs.x) / wc, (uvs.w - uvs.y) / hc);
            Vector2 iDis = new Vector2(1.0f / wc, 1.0f / hc);

            for (int i = 0; i < hc; i++) {
                for (int j = 0; j < wc; j++) {
                    Vector2 beginPos = new Vector2(dimensions.x + spDis.x * j, dimensions.y + spDis.y * i);
                    Vector2 endPos = new Vector2(dimensions.x + spDis.x * (j + 1), dimensions.y + spDis.y * (i + 1));
                    Vector2 uvBeginPos = new Vector2(uvs.x + uvDis.x * j, uvs.y + uvDis.y * i);
                    Vector2 uvEndPos = new Vector2(uvs.x + uvDis.x * (j + 1), uvs.y + uvDis.y * (i + 1));

                    // The corners go from min x and min y, to min x and max y, to max x and max y,
                    // to max x and min y, each paired with the matching UV.
                    this._vertices.Add(new Vector3(beginPos.x, beginPos.y));
                    this._uvs0.Add(new Vector2(uvBeginPos.x, uvBeginPos.y));

                    this._vertices.Add(new Vector3(beginPos.x, endPos.y));
                    this._uvs0.Add(new Vector2(uvBeginPos.x, uvEndPos.y));

                    this._vertices.Add(new Vector3(endPos.x, endPos.y));
                    this._uvs0.Add(new Vector2(uvEndPos.x, uvEndPos.y));

                    this._vertices.Add(new Vector3(endPos.x, beginPos.y));
                    this._uvs0.Add(new Vector2(uvEndPos.x, uvBeginPos.y));

                    // All four corners share the cell's normalized origin in UV1, so the shader
                    // can move a block as a unit. For example, column 3 of 10 in row 0 gives (0.3,
                    // 0).
                    Vector2 idx = new Vector2(iDis.x * j, iDis.y * i);

                    this._uvs1.Add(idx);
                    this._uvs1.Add(idx);
                    this._uvs1.Add(idx);
                    this._uvs1.Add(idx);

                    // The base index matches the four-vertex order above, and the two triangles
                    // are corners 0-1-2 and 2-3-0.
                    int idst = (i * wc + j) * 4;
                    this._indices.Add(idst);
                    this._indices.Add(idst + 1);
                    this._indices.Add(idst + 2);

                    this._indices.Add(idst + 2);
                    this._indices.Add(idst + 3);
                    this._indices.Add(idst);
                }
            }
        }

        private void set_material() {
            if (!this.sprite) {
                return;
            }

            // The material is created once from the shader. Later calls reuse it and only rebind
            // the textures.
            if (!this._material) {
                this._material = new Material(this.shader) {name = "__PIXEL_DISPER_MATERIAL__"};
                this.material = this._material;
            }

            this._material.SetTexture("_MainTex", this.sprite.texture);
            Texture2D alpha = this.sprite.associatedAlphaSplitTexture;
            // For a sprite with a split alpha texture, the texture is bound and the SPRITE_ETC1
            // keyword is switched on. Otherwise the keyword is switched off.
            if (alpha) {
                this._material.SetTexture("_AlphaTex", alpha);
                this._material.EnableKeyword("SPRITE_ETC1");
            }
            else {
                this._material.DisableKeyword("SPRITE_ETC1");
            }

            this._material.SetTexture("_Mask", this.mask);
            this._material.SetTexture("_Gradient", this.gradient);


            this.update_material();
        }

        private void update_material() {
            if (!this._material) {
                return;
            }

            this._material.SetFloat("_Ratio", this.ratio);
            this._material.SetColor("_Color", this.beginColor * this.color);
            this._material.SetColor("_DstColor", this.endColor * this.color);
            this._material.SetVector("_Distance", this.distance);
        }


        public void CalculateLayoutInputHorizontal() {
        }

        public void CalculateLayoutInputVertical() {
        }


        /// <summary>
        /// Sprite pixels per unit over canvas reference pixels per unit. For example, 200 over 100
        /// gives 2, so a 512-pixel sprite prefers a size of 256.
        /// </summary>
        public float pixelsPerUnit {
            get {
                float spritePixelsPerUnit = 100;
                if (this.sprite) {
                    spritePixelsPerUnit = this.sprite.pixelsPerUnit;
                }

                float referencePixlesPerUnit = 100;
                if (canvas) {
                    referencePixlesPerUnit = canvas.referencePixelsPerUnit;
                }

                return spritePixelsPerUnit / referencePixlesPerUnit;
            }
        }

        protected override void UpdateMaterial() {
            if (this.sprite) {
                this.set_material();
                Texture2D alpha = this.sprite.associatedAlphaSplitTexture;
                if (alpha) {
                    // The split alpha texture also goes to the canvas renderer. With no sprite,
                    // the renderer's alpha texture is cleared.
                    this.canvasRenderer.SetAlphaTexture(alpha);
                }
            }
            else {
                this.canvasRenderer.SetAlphaTexture(null);
            }

            base.UpdateMaterial();
        }

        public float minWidth {
            get { return 0.0f; }
        }

        public float preferredWidth {
            get {
                if (sprite == null) {
                    return 0;
                }

                return this.sprite.rect.width / pixelsPerUnit;
            }
        }

        /// <summary>
        /// -1 reports no flexible size to the layout system.
        /// </summary>
        public float flexibleWidth {
            get { return -1; }
        }

        public float minHeight {
            get { return 0.0f; }
        }

        public float preferredHeight {
            get {
                if (sprite == null) {
                    return 0;
                }

                return this.sprite.rect.height / pixelsPerUnit;
            }
        }

        public float flexibleHeight {
            get { return -1; }
        }

        public int layoutPriority {
            get { return 0; }
        }


        bool IImage.enabled {
            get { return base.enabled; }
            set { base.enabled = value; }
        }

        string IUIElement.name {
            get { return base.name; }
        }

        Transform IUIElement.transform {
            get { return base.transform; }
        }

        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) {
            if (!this.sprite) {
                // With no sprite, every point counts as a hit.
                return true;
            }


            Vector2 localPositionnew;
            // The result says only whether the screen point projects onto the rectangle's plane.
            // Neither the rect bounds, the mask nor the alpha is tested.
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, screenPoint, eventCamera,
                out localPositionnew);
        }

        /// <summary>
        /// Returns the drawn area in local space as min x, min y, max x and max y, after removing
        /// sprite padding and optionally fitting the sprite's aspect ratio inside the rect.
        /// </summary>
        private Vector4 get_dimensions(bool shouldPreserveAspect) {
            var padding = this.sprite ? DataUtility.GetPadding(this.sprite) : Vector4.zero;
            var size = this.sprite ? new Vector2(this.sprite.rect.width, this.sprite.rect.height) : Vector2.zero;

            var rect = this.GetPixelAdjustedRect();
            int spriteW = Mathf.RoundToInt(size.x);
            int spriteH = Mathf.RoundToInt(size.y);

            // Each padding side becomes a fraction of the sprite size. For example, 10 pixels of
            // left padding on a 100-pixel sprite gives 0.1.
            var v = new Vector4(
                padding.x / spriteW,
                padding.y / spriteH,
                (spriteW - padding.z) / spriteW,
                (spriteH - padding.w) / spriteH);

            // Example: a 200x100 rect with pivot 0.5 and a 100x100 sprite gives a sprite ratio of
            // 1, below the rect ratio of 2. The width shrinks to 100, and x shifts right by (200 -
            // 100) * 0.5 = 50.
            if (shouldPreserveAspect && size.sqrMagnitude > 0.0f) {
                float spriteRatio = size.x / size.y;
                float rectRatio = rect.width / rect.height;

                if (spriteRatio > rectRatio) {
                    float oldHeight = rect.height;
                    rect.height = rect.width * (1.0f / spriteRatio);
                    rect.y += (oldHeight - rect.height) * this.rectTransform.pivot.y;
                }
                else {
                    float oldWidth = rect.width;
                    rect.width = rect.height * spriteRatio;
                    rect.x += (oldWidth - rect.width) * this.rectTransform.pivot.x;
                }
            }

            // The padding fractions are applied to the fitted rect to give the final corners.
            return new Vector4(rect.x + rect.width * v.x,
                rect.y + rect.height * v.y,
                rect.x + rect.width * v.z,
                rect.y + rect.height * v.w
            );
        }
    }
}
