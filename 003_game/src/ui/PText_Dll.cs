/*
 * Text component that can shorten its output with a trailing "..." to fit its rect. It also
 * rewrites named colors in rich-text color tags into hex form whenever text arrives through the
 * language or value interfaces. OnPopulateMesh runs the optional shortening, regenerates the
 * glyphs through cachedTextGenerator, and copies them quad by quad into the mesh, scaled to units
 * and snapped to the pixel grid. The shortening and tag reading share static string builders.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using pure.database;
using pure.lang;
using pure.ui;
using pure.utils.color;
using UnityEngine;
using UnityEngine.UI;
using XLua;

namespace game.ui {
  public abstract class PText_Dll : TextBase, ILangElement,
    IValueField<string>, IValueField<Color> {
    /// <summary>
    /// 可变文本颜色平台
    /// </summary>
    [BlackList]
    public ColorPlatter colorPlatter;

    /// <summary>
    /// 结束符号
    /// </summary>
    public static string POST_FIX = "...";

    /// <summary>
    /// 是否显示结尾符号
    /// </summary>
    public bool useEllipsis;

    private static readonly StringBuilder sb_0 = new StringBuilder();
    private static readonly StringBuilder sb_1 = new StringBuilder();
    private static readonly UIVertex[] s_temp_verts = new UIVertex[4];

    /// <summary>
    /// Lays the text out once in the current rect to learn how many characters are visible, then
    /// cuts to one fewer than that and appends POST_FIX. With rich text, tags are copied whole and
    /// never split. If the last tag copied was not a closing color tag, the next tag after the cut
    /// is appended after the ellipsis.
    /// </summary>
    private string ellipsis(string src) {
      sb_0.Length = 0;
      if (string.IsNullOrEmpty(src)) {
        return string.Empty;
      }

      var generator = cachedTextGenerator;
      var rt = rectTransform.rect;
      var settings = GetGenerationSettings(rt.size);
      generator.PopulateWithErrors(src, settings, gameObject);
      var count = generator.characterCountVisible;
      if (count == 0) {
        return string.Empty;
      }

      // Already fits, so it is returned unchanged.
      if (src.Length <= count) {
        return src;
      }

      if (!supportRichText) {
        // For example, 10 visible characters of a 15-character string give the first 9 plus "...".
        return src.Substring(0, count - 1) + POST_FIX;
      }

      var total = src.Length;
      var hasColorMark = false;
      var i = 0;
      while (i < total) {
        var c = src[i];
        if (c == '<' && read_symbol(src, ref i, out var s)) {
          sb_0.Append(s);
          hasColorMark = s != "</color>";
        }
        else {
          sb_0.Append(c);
          i++;
          // The limit is checked against the builder's length, which also counts any tag text
          // copied so far.
          if (sb_0.Length >= count - 1) {
            break;
          }
        }
      }

      sb_0.Append(POST_FIX);

      if (hasColorMark && read_symbol(src, ref i, out var tag)) {
        sb_0.Append(tag);
      }

      return sb_0.ToString();
    }

    /// <summary>
    /// Starting at ptr, skips to the first '&lt;' and captures through the next '&gt;'; on success
    /// ptr moves past the tag and the trimmed tag is returned. With no '&lt;' left, it returns
    /// false and leaves ptr as it was.
    /// </summary>
    private static bool read_symbol(string src, ref int ptr, out string str) {
      sb_1.Length = 0;
      var p = ptr;
      var open = false;
      for (var i = p; i < src.Length; i++) {
        var c = src[i];
        if (c == '<') {
          open = true;
        }

        if (open) {
          sb_1.Append(c);
        }

        if (c == '>' && open) {
          p++;
          break;
        }

        p++;
      }

      var b = sb_1.Length > 0;
      if (b) {
        str = sb_1.ToString().Trim();
        ptr = p;
        return b;
      }

      str = string.Empty;
      return b;
    }

    [SerializeField] 
    private bool _multiLang = true;

    [SerializeField] 
    private string _langKey = string.Empty;

    public bool multiLang {
      get => _multiLang;
      set => _multiLang = value;
    }

    public string langContent => text;

    public string langKey {
      get => _langKey;
      set => _langKey = value;
    }

    void ILangElement.Restore(string val) {
      // Named colors are converted only when rich text is enabled.
      if (supportRichText) {
        val = transfer_color(val);
      }

      text = val;
    }

    protected override void Awake() {
      // The palette is initialized before the base Awake runs.
      if (colorPlatter != null) {
        colorPlatter.Init(this);
      }

      base.Awake();
    }
    
    protected override void OnPopulateMesh(VertexHelper toFill) {
      if (font == null) {
        return;
      }
      // The local text shadows the property, so the generator below lays out the shortened string
      // while the property keeps the full value.
      var text = useEllipsis ? ellipsis(this.text) : this.text;
      // We don't care if we the font Texture changes while we are doing our Update.
      // The end result of cachedTextGenerator will be valid for this instance.
      // Otherwise we'll be unable to close the loop of invalidation and rebuilding
      m_DisableFontTextureRebuiltCallback = true;
      cachedTextGenerator.PopulateWithErrors(text, GetGenerationSettings(rectTransform.rect.size), gameObject);

      //Fill the supplied VertexHelper with data generated from the cachedTextGenerator. 
      // Setup the local verts of the UI.Text with the data generated from the cachedTextGenerator
      // with pixelPerUnit multiplied back in.
      toFill.Clear();
      var verts = cachedTextGenerator.verts;
      if (verts.Count > 0) {
        var unitsPerPixel = 1 / pixelsPerUnit;
        var vertCount = verts.Count;

        //Last 4 verts are always a new line...
        var roundingOffset = new Vector2(verts[0].position.x, verts[0].position.y) * unitsPerPixel;
        // The first vertex is snapped to the pixel grid, and the same shift is applied to all
        // vertices so the whole block moves together.
        roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;
        if (roundingOffset != Vector2.zero) {
          for (int i = 0; i < vertCount; ++i) {
            // i & 3 is the corner index within the current quad; once corner 3 is filled, the
            // whole quad is emitted.
            int tempVertsIndex = i & 3;
            s_temp_verts[tempVertsIndex] = verts[i];
            s_temp_verts[tempVertsIndex].position *= unitsPerPixel;
            s_temp_verts[tempVertsIndex].position.x += roundingOffset.x;
            s_temp_verts[tempVertsIndex].position.y += roundingOffset.y;
            if (tempVertsIndex == 3)
              toFill.AddUIVertexQuad(s_temp_verts);
          }
        }
        else {
          for (int i = 0; i < vertCount; ++i) {
            int tempVertsIndex = i & 3;
            s_temp_verts[tempVertsIndex] = verts[i];
            s_temp_verts[tempVertsIndex].position *= unitsPerPixel;
            if (tempVertsIndex == 3)
              toFill.AddUIVertexQuad(s_temp_verts);
          }
        }
      }

      m_DisableFontTextureRebuiltCallback = false;
    }

    void IValueField<string>.SetValue(string val) {
      if (supportRichText) {
        val = transfer_color(val);
      }

      // Assigns only when the value differs, so an equal string does not go through the text
      // setter.
      if (text != val) {
        text = val;
      }
    }

    string IValueField<string>.GetValue() {
      return m_Text;
    }

    void IValueField<Color>.SetValue(Color val) {
      color = val;
    }

    Color IValueField<Color>.GetValue() {
      return color;
    }

    /// <summary>
    /// Group 1 captures the color name; further words inside the tag are allowed and are dropped by
    /// the rewrite.
    /// </summary>
    public static readonly Regex colorReg = new Regex(@"<\s*color\s*=\s*(\w+)\s*[\w\s]*>");

    /// <summary>
    /// Replaces each color tag whose name TextColor recognizes with a tag holding Color2Hex of that
    /// color; unknown names are left as written. Replace swaps every occurrence of the same tag
    /// text at once. Null or empty input is returned as is.
    /// </summary>
    public static string transfer_color(string val) {
      if (string.IsNullOrEmpty(val)) {
        return val;
      }

      var matches = colorReg.Matches(val);
      for (var i = 0; i < matches.Count; i++) {
        var m = matches[i];
        if (m.Groups.Count == 2 && TextColor.TryGetColor(m.Groups[1].Value, out var ret)) {
          var cc = $"<color={TextColor.Color2Hex(ret)}>";
          val = val.Replace(m.Groups[0].Value, cc);
        }
      }

      return val;
    }
  }
}
