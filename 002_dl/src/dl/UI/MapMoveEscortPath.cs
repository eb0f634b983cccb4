/*
 * Draws the escort route on a map as a trail of sprite dots and hides the dots the cart has
 * already passed. On enable, or when cameraRotate changes, make gathers the 3D waypoints from the
 * escort bridge, samples them every step units and converts each sample to map UI coordinates.
 * Tick finds the first segment the cart has passed and, when that index advances, rebuilds the
 * mesh, which draws one quad per dot from that index on. Material and texture follow the sprite,
 * including its alpha-split texture.
 */
using System.Collections;
using System.Collections.Generic;
using game.ai.entity;
using game.ui;
using pure.ticker;
using pure.ui;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.utils.tween.calc;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace dl.UI
{
    public class MapMoveEscortPath : MaskableGraphic, IMapControl, ITicker
    {
        private readonly PathInterpolator _interpolator = new PathInterpolator();
        /// <summary>
        ///     sprite
        /// </summary>
        public Sprite sprite;

        /// <summary>
        ///     点的大小
        /// </summary>
        public float dotSize;

        /// <summary>
        ///     描述地图配置
        /// </summary>
        public MapControl_Dll control;

        public float step = 1f;

        /// <summary>
        ///     Sprites As Textures Are Packed In Two Halves, This Is The Alpha Texture.
        /// </summary>
        public override Material material
        {
            get
            {
                if (m_Material != null)
                    return m_Material;
                if ((bool) sprite && sprite.associatedAlphaSplitTexture != null)
                    return Image.defaultETC1GraphicMaterial;
                return defaultMaterial;
            }
            set => base.material = value;
        }

        /// <summary>
        ///     Image's Texture.
        /// </summary>
        public override Texture mainTexture
        {
            get
            {
                if (sprite != null)
                    return sprite.texture;
                return s_WhiteTexture;
            }
        }

        public Vector2 offset { get; set; }

        public float cameraRotate
        {
            get => _cameraRotate;
            set
            {
                _cameraRotate = value;
                // Setting the rotation rebuilds the whole route.
                make();
            }
        }

        public void OnSceneChange()
        {
            
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            if (!sprite)
            {
                canvasRenderer.SetAlphaTexture(null);
                return;
            }

            var alphaTex = sprite.associatedAlphaSplitTexture;
            if (alphaTex)
                canvasRenderer.SetAlphaTexture(alphaTex);
        }

        private Vector3 _nowPos;
        private float _cameraRotate;
        private Vector2[] _vertics; // {pos, dis}
        private int _index = 0;
        private IModelEntity _cart;

        public void Tick(double now)
        {
            if (_vertics != null)
            {
                var index = find_pass_point();
                if (index != _index)
                {
                    _index = index;
                    SetVerticesDirty();
                }
            }
        }

        private void make_graphic_node(IList<Vector3> pos)
        {
            _interpolator.waypoints = pos;
            // Example: a 95-unit path with step 2 gives 47 dots sampled at fractions 0, 1/47 …
            // 46/47, so the endpoint itself is not drawn. A path shorter than step gives no dots.
            var dataLen = (int)(_interpolator.totalDistance / step);
            _vertics = new Vector2[dataLen]; // {pos, dis}
            _index = 0;
            // Each map position is shifted by pivot times rect size, the same shift
            // find_pass_point applies to the cart.
            Vector2 pivot = rectTransform.pivot * rectTransform.rect.size;
            Vector2 localPos=default;
            for (var i = 0; i < dataLen; i++)
            {
                control.TryWorld2Map(_interpolator.Interpolate(i / (float) dataLen), out localPos);
                _vertics[i] = localPos + pivot;
            }
            SetVerticesDirty();
        }

        private void make()
        {
            var escort = dl.server.BridgeFieldEscort.instance;
            if (!escort)
            {
                _vertics = null;
                SetVerticesDirty();
                return;
            }

            _cart = escort.myCart;
            // Without a cart the previous route is kept.
            if (_cart == null) return;
            using (RecycleListVO<Vector3> recycle3DList = default)
            {
                var points = recycle3DList.list;
                foreach (var waypoint in escort.points)
                foreach (var waypoint3D in waypoint.GetWaypoint3D(true))
                    points.Add(waypoint3D);
          
                // The points are copied into an array before the recycled list is disposed at the
                // end of the using block.
                make_graphic_node(points.ToArray());
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            make();
        }

        private int find_pass_point()
        {
            // The current index is returned unchanged when the cart or its map position is
            // unavailable, and the scan starts at _index, so the trail never moves backward.
            if (_cart == null) return _index;
            _nowPos = _cart.position;
            var mapPos = default(Vector2); // 3d->ui坐标
            if (!control.TryWorld2Map(_nowPos, out mapPos))
            {
                return _index;
            }

            Vector2 pivot = rectTransform.pivot * rectTransform.rect.size;
            var center = mapPos + pivot; // 中心点要转换的点
            // The first pair of consecutive dots with the cart between them decides; the dot after
            // that pair becomes the first one drawn.
            for (var i = _index; i < _vertics.Length - 1; i++)
            {
                var startPos = _vertics[i];
                var endPos = _vertics[i+1];
                if (VectorMath.Dot(startPos - center, endPos - center) < 0)   // 如果夹角大于90度则判断成功（点乘小于0）
                    return i+1;
            }

            return _index;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (sprite && _vertics!=null)
            {
                // Skipping dots before _index is how the passed part of the route disappears.
                for (var i = _index;i< _vertics.Length;i++)
                    add_quad(_vertics[i], vh);
            }
        }

        private void add_quad(Vector2 v, VertexHelper toFill)
        {
            var dotRect = RectMath2F.Extend(new Rect(v.x, v.y, 0, 0), dotSize, dotSize);
            var outerOuv = DataUtility.GetOuterUV(sprite);
            var rect = new Rect(outerOuv.x, outerOuv.y, (outerOuv.z - outerOuv.x), outerOuv.w - outerOuv.y);
            v = dotRect.position; 
            // VectorMath.verts and vertex are shared buffers, refilled for each quad; corners go
            // bottom-left, top-left, top-right, bottom-right.
            var verts = VectorMath.verts;
            var vertex = VectorMath.vertex;
            verts[0] = new Vector3(dotRect.x, dotRect.y);
            verts[1] = new Vector3(dotRect.x, dotRect.yMax);
            verts[2] = new Vector3(dotRect.xMax, dotRect.yMax);
            verts[3] = new Vector3(dotRect.xMax, dotRect.y);
            for (var i = 0; i < 4; i++)
            {
                var vertPos = verts[i];
                vertex[i].position = vertPos;
                // uv0 is derived from the vertex position within the dot rect and the sprite's
                // outer UV rect.
                vertex[i].uv0 = GraphicTools.TransferUV(vertPos,dotRect, rect);
                vertex[i].color = color;
            }

            toFill.AddUIVertexQuad(vertex);
        }
    }
}
