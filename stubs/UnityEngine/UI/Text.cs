// Stand-in for the Unity engine: Text with a simple fixed-advance TextGenerator (half an em per narrow glyph, one em per wide glyph), InputField
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public TextAnchor textAnchor;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public sealed class TextGenerator
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();

        public IList<UIVertex> verts
        {
            get { return m_Verts; }
        }

        public int characterCountVisible { get; private set; }

        static float Advance(char c, int size)
        {
            return c < 0x1100 ? size * 0.5f : size;
        }

        static List<string> Lines(string str, TextGenerationSettings s, float width)
        {
            var lines = new List<string>();
            foreach (var raw in (str ?? "").Split('\n'))
            {
                int start = 0;
                float w = 0f;
                for (int i = 0; i < raw.Length; i++)
                {
                    float a = Advance(raw[i], s.fontSize);
                    // Breaks at whichever glyph overflows the width, even inside a word, where
                    // Unity breaks at spaces when it can.
                    if (s.horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f && w + a > width && i > start)
                    {
                        lines.Add(raw.Substring(start, i - start));
                        start = i;
                        w = 0f;
                    }
                    w += a;
                }
                lines.Add(raw.Substring(start));
            }
            return lines;
        }

        static float Width(string line, int size)
        {
            float w = 0f;
            foreach (var c in line)
                w += Advance(c, size);
            return w;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float w = 0f;
            foreach (var line in (str ?? "").Split('\n'))
                w = Mathf.Max(w, Width(line, settings.fontSize));
            return w;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            return Lines(str, settings, settings.generationExtents.x).Count * settings.fontSize * settings.lineSpacing;
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            return PopulateWithErrors(str, settings, null);
        }

        /// <summary>
        /// The font, richText and scaleFactor settings are never read and the result is always
        /// true, while Unity measures the font's glyphs, parses rich-text tags, scales the output
        /// by scaleFactor and returns false on generation errors.
        /// </summary>
        public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context)
        {
            m_Verts.Clear();
            characterCountVisible = 0;
            var ext = settings.generationExtents;
            var lines = Lines(str, settings, ext.x);
            float lh = settings.fontSize * settings.lineSpacing;
            int anchor = (int)settings.textAnchor;
            float top = ext.y * (1f - settings.pivot.y);
            float total = lines.Count * lh;
            float y = anchor / 3 == 0 ? top : anchor / 3 == 1 ? top - (ext.y - total) * 0.5f : top - (ext.y - total);
            foreach (var line in lines)
            {
                if (settings.verticalOverflow == VerticalWrapMode.Truncate && ext.y > 0f && y - lh < top - ext.y - 0.01f)
                    break;
                float lw = Width(line, settings.fontSize);
                float x = -ext.x * settings.pivot.x + (anchor % 3 == 0 ? 0f : anchor % 3 == 1 ? (ext.x - lw) * 0.5f : ext.x - lw);
                foreach (var c in line)
                {
                    float a = Advance(c, settings.fontSize);
                    Color32 col = settings.color;
                    // Every glyph quad spans the whole 0 to 1 UV square instead of that glyph's
                    // place in a font atlas as in Unity.
                    m_Verts.Add(new UIVertex { position = new Vector3(x, y), color = col, uv0 = new Vector4(0f, 1f, 0f, 0f) });
                    m_Verts.Add(new UIVertex { position = new Vector3(x + a, y), color = col, uv0 = new Vector4(1f, 1f, 0f, 0f) });
                    m_Verts.Add(new UIVertex { position = new Vector3(x + a, y - lh), color = col, uv0 = new Vector4(1f, 0f, 0f, 0f) });
                    m_Verts.Add(new UIVertex { position = new Vector3(x, y - lh), color = col, uv0 = new Vector4(0f, 0f, 0f, 0f) });
                    x += a;
                    characterCountVisible++;
                }
                characterCountVisible++;
                y -= lh;
            }
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        static readonly UIVertex[] s_TempVerts = new UIVertex[4];
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_RichText = true;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] protected string m_Text = string.Empty;
        protected bool m_DisableFontTextureRebuiltCallback;
        TextGenerator m_TextCache;
        TextGenerator m_TextCacheForLayout;

        public TextGenerator cachedTextGenerator
        {
            get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
        }

        public TextGenerator cachedTextGeneratorForLayout
        {
            get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); }
        }

        public Font font
        {
            get { return m_Font; }
            set
            {
                m_Font = value;
                SetAllDirty();
            }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value)
                    return;
                m_Text = value ?? "";
                // Only vertices are marked dirty; Unity's setter also marks the layout dirty, as
                // its font size, rich text and alignment setters do.
                SetVerticesDirty();
            }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
            set
            {
                m_RichText = value;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set
            {
                m_FontSize = value;
                SetVerticesDirty();
            }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set
            {
                m_Alignment = value;
                SetVerticesDirty();
            }
        }

        public float pixelsPerUnit
        {
            get
            {
                // Unity derives this from the font's own size when the font is not dynamic; here
                // it is always the canvas scale factor, or 1 without a canvas.
                var c = canvas;
                return c ? c.scaleFactor : 1f;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                font = m_Font,
                color = color,
                fontSize = m_FontSize,
                lineSpacing = m_LineSpacing,
                richText = m_RichText,
                scaleFactor = pixelsPerUnit,
                textAnchor = m_Alignment,
                horizontalOverflow = m_HorizontalOverflow,
                verticalOverflow = m_VerticalOverflow,
                generationExtents = extents,
                pivot = rectTransform.pivot
            };
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (font == null)
                return;
            m_DisableFontTextureRebuiltCallback = true;
            cachedTextGenerator.PopulateWithErrors(text, GetGenerationSettings(rectTransform.rect.size), gameObject);
            var verts = cachedTextGenerator.verts;
            float unitsPerPixel = 1f / pixelsPerUnit;
            toFill.Clear();
            // Unity first shifts all vertices by a rounding offset so the first glyph lands on a
            // whole pixel; this stub copies the positions unshifted.
            for (int i = 0; i < verts.Count; i++)
            {
                int k = i & 3;
                s_TempVerts[k] = verts[i];
                s_TempVerts[k].position *= unitsPerPixel;
                if (k == 3)
                    toFill.AddUIVertexQuad(s_TempVerts);
            }
            m_DisableFontTextureRebuiltCallback = false;
        }

        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
        public float minWidth { get { return 0f; } }
        public float minHeight { get { return 0f; } }
        public float flexibleWidth { get { return -1f; } }
        public float flexibleHeight { get { return -1f; } }
        public int layoutPriority { get { return 0; } }

        public virtual float preferredWidth
        {
            get { return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit; }
        }

        public virtual float preferredHeight
        {
            get { return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f))) / pixelsPerUnit; }
        }
    }

    public partial class InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0
        }

        public enum InputType
        {
            Standard = 0
        }

        public enum CharacterValidation
        {
            None = 0
        }

        public enum LineType
        {
            SingleLine = 0
        }
    }
}
