/*
 * Rebuilds a text mesh so its glyphs are tinted by a Unity Gradient laid along an axis turned by a
 * rotation angle. After the base class generates the text mesh, one fill routine is chosen by fill
 * mode. It copies the vertices out and clears the helper. For each gradient box (one per glyph,
 * per line, or one for all text) it builds a box matrix, has CaculateColorArea cut the box into
 * one band per pair of adjacent color keys, and has PaintCharacter clip every band against each
 * glyph and emit the pieces as new colored triangles. _colorAreas and two static quad buffers are
 * shared scratch state, rewritten for every box.
 */
using System;
using System.Collections.Generic;
using System.Security;
using pure.lang;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.UI;
using pure.utils.mathTools;

namespace game.ui {
  /// <summary>
  /// 漸層文字
  /// </summary>
  public abstract class PGradientText_Dll : TextBase, ILangElement, IValueField<string> {
    /// <summary>
    /// 旋轉角度
    /// </summary>
    [SerializeField] private float _rotate;

    /// <summary>
    /// 漸變模式
    /// </summary>
    [SerializeField] private FillMode _fillMode;

    /// <summary>
    /// 漸變色
    /// </summary>
    [SerializeField] private Gradient _gradient = new Gradient();

    [SerializeField] private bool _multiLang = true;

    [SerializeField] private string _langKey = string.Empty;

    /// <summary>
    /// One ColorArea per adjacent pair of gradient color keys; reused between rebuilds and
    /// reallocated only when the key count changes.
    /// </summary>
    private ColorArea[] _colorAreas;

    /// <summary>
    /// 漸層填充方式
    /// </summary>
    public enum FillMode {
      /// <summary>
      /// 單個文字
      /// </summary>
      Single,

      /// <summary>
      /// 單行
      /// </summary>
      Line,

      /// <summary>
      /// 整體
      /// </summary>
      All,
    }

    /// <summary>
    /// 旋轉角度
    /// </summary>
    public float rotate {
      get { return _rotate; }
      set {
        // A repeated assignment of the same angle does not dirty the vertices or force a mesh
        // rebuild.
        if (!_rotate.Equals(value)) {
          _rotate = value;
          SetVerticesDirty();
        }
      }
    }

    /// <summary>
    /// 漸變模式
    /// </summary>
    public FillMode fillMode {
      get { return _fillMode; }
      set {
        if (_fillMode != value) {
          _fillMode = value;
          SetVerticesDirty();
        }
      }
    }

    /// <summary>
    /// 漸變色
    /// </summary>
    public Gradient gradient {
      get { return _gradient; }
      set {
        // Compared by reference, so editing the same Gradient instance in place and assigning it
        // back does not mark the vertices dirty; a new instance is needed to trigger a rebuild.
        if (!ReferenceEquals(_gradient, value)) {
          _gradient = value;
          SetVerticesDirty();
        }
      }
    }

    public bool multiLang {
      get => _multiLang;
      set => _multiLang = value;
    }

    public string langContent => text;

    public string langKey {
      get => _langKey;
      set => _langKey = value;
    }


    public void Restore(string val) {
      text = val;
    }

    void IValueField<string>.SetValue(string val) {
      text = val;
    }

    /// <summary>
    /// Reads the serialized field directly rather than going through the text property.
    /// </summary>
    string IValueField<string>.GetValue() {
      return m_Text;
    }

    protected override void OnPopulateMesh(VertexHelper toFill) {
      base.OnPopulateMesh(toFill);
      // With fewer than two color keys there is no band to paint, so the plain mesh from the base
      // class is kept as is.
      if (_gradient.colorKeys.Length < 2) {
        return;
      }

      // The flag stays set for the whole repaint and is cleared in finally even if a fill routine
      // throws.
      m_DisableFontTextureRebuiltCallback = true;
      try {
        switch (_fillMode) {
          // An unknown mode leaves the base mesh untouched.
          default:
            return;
          case FillMode.Single:
            FillSingle(toFill);
            break;
          case FillMode.Line:
            FillLine(toFill);
            break;
          case FillMode.All:
            FillColorAll(toFill);
            break;
        }
      }
      finally {
        m_DisableFontTextureRebuiltCallback = false;
      }
    }

    /// <summary>
    /// charQuad1 is separate because FillLine fills charQuad0 with the current glyph before calling
    /// DrawSingleLine, which would otherwise overwrite it before it is appended to the line.
    /// </summary>
    private static readonly UIVertex[] charQuad0 = new UIVertex[4];
    private static readonly UIVertex[] charQuad1 = new UIVertex[4];

    /// <summary>
    /// 单个字符
    /// </summary>
    /// <param name="toFill"></param>
    private void FillSingle(VertexHelper toFill) {
      using var scope = new RecycleListVO<UIVertex>();

      var count = toFill.currentVertCount;
      var verts = scope.list;
      // Each glyph is taken as a quad of four consecutive vertices, so the loop below steps by
      // four.
      verts.Capacity = count;
      var vert = new UIVertex();
      for (var i = 0; i < count; i++) {
        toFill.PopulateUIVertex(ref vert, i);
        verts.Add(vert);
      }

      // The helper is cleared so that only the gradient pieces written by PaintCharacter remain.
      toFill.Clear();

      for (var i = 0; i < count; i += 4) {
        charQuad0[0] = verts[i];
        charQuad0[1] = verts[i + 1];
        charQuad0[2] = verts[i + 2];
        charQuad0[3] = verts[i + 3];
        // Each glyph gets its own box, so every character shows the full gradient across itself.
        var rect = RectMath2F.CaculateBoundary(charQuad0);
        var matrix = MatrixUtils.BuildGradientBox(rect, _rotate);
        CaculateColorArea(matrix, rect);
        var inv = matrix.inverse;
        PaintCharacter(toFill, charQuad0, inv);
      }
    }

    /// <summary>
    /// 单行漸層
    /// </summary>
    /// <param name="toFill"></param>
    private void FillLine(VertexHelper toFill) {
      var count = toFill.currentVertCount;
      using var scope = new RecycleListVO<UIVertex>();
      using var scope1 = new RecycleListVO<UIVertex>();
      var verts = scope.list;
      verts.Capacity = count;
      var quad = new UIVertex();
      for (var i = 0; i < count; i++) {
        toFill.PopulateUIVertex(ref quad, i);
        //クァッド保存
        verts.Add(quad);
      }

      //全クァッドクリア
      toFill.Clear();

      // Negative infinity means the first glyph can never start a new line.
      var lastX = float.NegativeInfinity;

      var quadList = scope1.list;

      //クァッド走査
      for (var i = 0; i < count; i += 4) {
        charQuad0[0] = verts[i];
        charQuad0[1] = verts[i + 1];
        charQuad0[2] = verts[i + 2];
        charQuad0[3] = verts[i + 3];
        var x = Mathf.Min(charQuad0[0].position.x, charQuad0[1].position.x, charQuad0[2].position.x,
          charQuad0[3].position.x);
        // A glyph whose leftmost x is smaller than the previous glyph's marks a line break. For
        // example, left edges 0, 10, 20 then 0 close a line of three glyphs before the fourth.
        if (x < lastX) {
          DrawSingleLine(quadList, toFill);
          quadList.Clear();
        }

        quadList.AddRange(charQuad0);
        lastX = x;
      }

      // Flushes the final line, which no later break can close.
      if (quadList.Count != 0) {
        DrawSingleLine(quadList, toFill);
      }
    }

    private void DrawSingleLine(List<UIVertex> verts, VertexHelper toFill) {
      // Needs at least one whole quad.
      if (verts.Count < 4) {
        return;
      }

      // The box spans every glyph on the line, so the gradient runs across the line rather than
      // restarting per glyph.
      var rect = RectMath2F.CaculateBoundary(verts);
      var matrix = MatrixUtils.BuildGradientBox(rect, _rotate);
      var inv = matrix.inverse;
      CaculateColorArea(matrix, rect);
      var count = verts.Count;
      for (var i = 0; i < count; i += 4) {
        charQuad1[0] = verts[i];
        charQuad1[1] = verts[i + 1];
        charQuad1[2] = verts[i + 2];
        charQuad1[3] = verts[i + 3];
        PaintCharacter(toFill, charQuad1, inv);
      }
    }

    /// <summary>
    /// 整顛漸層
    /// </summary>
    /// <param name="toFill"></param>
    private void FillColorAll(VertexHelper toFill) {
      using var scope = new RecycleListVO<UIVertex>();
      var count = toFill.currentVertCount;
      var verts = scope.list;
      verts.Capacity = count;
      var quad = new UIVertex();
      for (var i = 0; i < count; i++) {
        toFill.PopulateUIVertex(ref quad, i);
        //クァッド保存
        verts.Add(quad);
      }

      //全クァッドから出力範囲の作成
      var rect = RectMath2F.CaculateBoundary(verts);
      // The bounds are taken over every vertex before the clear, so one box covers the whole text.
      var matrix = MatrixUtils.BuildGradientBox(rect, _rotate);
      CaculateColorArea(matrix, rect);
      var inv = matrix.inverse;
      //全クァッドクリア
      toFill.Clear();
      //クァッド走査
      for (var i = 0; i < count; i += 4) {
        charQuad0[0] = verts[i];
        charQuad0[1] = verts[i + 1];
        charQuad0[2] = verts[i + 2];
        charQuad0[3] = verts[i + 3];
        PaintCharacter(toFill, charQuad0, inv);
      }
    }

    /// <summary>
    /// 单个字符的上色
    /// </summary>
    /// <param name="tofill">要填充的VertexHelper</param>
    /// <param name="qs">原始的Vertex</param>
    /// <param name="inv">反矩阵</param>
    private void PaintCharacter(VertexHelper tofill, UIVertex[] qs, Matrix4x4 inv) {
      // The glyph's axis-aligned bounds are the clip shape; each band's transformed contour is
      // intersected with it.
      var rect = RectMath2F.CaculateBoundary(qs);
      //绘制线段
      for (var j = 0; j < _colorAreas.Length; j++) {
        var polygon = RectMath2F.PolygenIntersect(_colorAreas[j].contours, rect);
        // Bands that miss the glyph, or only touch it along an edge, give fewer than three points
        // and add nothing.
        if (polygon.Length < 3) {
          continue;
        }
        // Index of the first vertex added for this piece, used as the shared corner of the
        // triangle fan.
        var index = tofill.currentVertCount;
        //添加顶点
        for (var k = 0; k < polygon.Length; k++) {
          tofill.AddVert(CalCharVert(polygon[k], qs, inv, _colorAreas[j]));
        }

        //生成这块区域的三角面
        for (var n = 1; n < polygon.Length - 1; n++) {
          // A convex polygon of n points becomes n − 2 triangles fanned from its first vertex;
          // five points give (0,1,2), (0,2,3), (0,3,4).
          tofill.AddTriangle(index, index + n, index + n + 1);
        }
      }
    }

    /// <summary>
    /// Builds a vertex at a clipped point. The position is kept, the UV is interpolated between the
    /// quad's corners 0 and 2 according to where the point sits between them, and the color comes
    /// from the band.
    /// </summary>
    private static UIVertex CalCharVert(Vector2 pos, UIVertex[] quad, Matrix4x4 inv, ColorArea colorArea) {
      var vert = new UIVertex {
        position = pos
      };
      var uv0 = new Vector2();
      var lb = quad[0].position;
      var rt = quad[2].position;
      var uvLb = (Vector2)quad[0].uv0;
      var uvl = (Vector2)quad[1].uv0;
      var uvRt = (Vector2)quad[2].uv0;
      // When corners 1 and 2 differ in UV x, UV x is interpolated by position y and UV y by
      // position x; otherwise each UV axis follows its own position axis. A point halfway between
      // corners 0 and 2 on both axes gets the UV midpoint either way.
      if (!uvRt.x.Equals(uvl.x)) {
        uv0.x = Mathf.Lerp(uvLb.x, uvRt.x, (pos.y - lb.y) / (rt.y - lb.y));
        uv0.y = Mathf.Lerp(uvLb.y, uvRt.y, (pos.x - lb.x) / (rt.x - lb.x));
      }
      else {
        uv0.x = Mathf.Lerp(uvLb.x, uvRt.x, (pos.x - lb.x) / (rt.x - lb.x));
        uv0.y = Mathf.Lerp(uvLb.y, uvRt.y, (pos.y - lb.y) / (rt.y - lb.y));
      }

      vert.uv0 = uv0;
      vert.color = colorArea.Caculate(pos, inv);
      return vert;
    }

    /// <summary>
    /// For each adjacent key pair, cuts a horizontal band out of the unrotated box, from key1.time
    /// to key2.time of its height, and stores the two end colors. The band's corners are then
    /// mapped through the box matrix into the contours used for clipping. For example, keys at 0,
    /// 0.5 and 1 on a box of height 40 starting at y = 0 give bands from 0 to 20 and from 20 to 40.
    /// </summary>
    private void CaculateColorArea(Matrix4x4 matrix, Rect rect) {
      var keys = _gradient.colorKeys;
      var colorCount = keys.Length;
      // Reallocates only when the band count changes.
      if (_colorAreas == null || _colorAreas.Length != colorCount - 1) {
        _colorAreas = new ColorArea[colorCount - 1];
        for (var i = 0; i < _colorAreas.Length; i++) {
          _colorAreas[i] = new ColorArea();
        }
      }

      for (var i = 0; i < colorCount - 1; i++) {
        var key1 = keys[i];
        var key2 = keys[i + 1];
        // The colors come from Evaluate at the key times, so the gradient's alpha is included as
        // well.
        _colorAreas[i].a = _gradient.Evaluate(key1.time);
        _colorAreas[i].b = _gradient.Evaluate(key2.time);
        var rt = rect;
        rt.y = rect.y + (rect.height * key1.time);
        rt.height = (key2.time - key1.time) * rect.height;
        _colorAreas[i].rect = rt;
        var contours = _colorAreas[i].contours;
        contours[0] = matrix.MultiplyPoint(new Vector2(rt.x, rt.y));
        contours[1] = matrix.MultiplyPoint(new Vector2(rt.xMax, rt.y));
        contours[2] = matrix.MultiplyPoint(new Vector2(rt.xMax, rt.yMax));
        contours[3] = matrix.MultiplyPoint(new Vector2(rt.x, rt.yMax));
      }
    }
  }
}
