/*
 * Draws the route from the followed entity to the map guide location as a strip of sprite-textured
 * quads. Tick runs no more often than interval allows and asks PathGuideManager for the map
 * location. It re-runs the navigation scene's path search only when the destination changed or the
 * entity moved far enough, then stores the result in _paths and marks the vertices dirty.
 * OnPopulateMesh converts the stored points to map coordinates through the parent MapControl_Dll
 * and builds one quad per segment, clipped to the rect or its inscribed circle according to shape.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

using game.ai.entity;
using game.ai.machine;
using game.cam;
using game.manager;
using game.mono.range;
using game.physic;
using pure.physic;
using pure.ticker;
using pure.utils.memory;
using pure.ui;
using pure.utils.mathTools;
using Component_Sprites = UnityEngine.Sprites.DataUtility;

namespace game.ui
{
	public abstract class MapGuidePath_Dll : Graphic, ILayoutElement, IMapControl, ITicker
	{
		private Vector2 _offset;

		public Vector2 offset
		{
			get
			{
				return _offset;
			}
			set
			{
				if (_offset != value) {
					_offset = value;
					SetVerticesDirty();
				}
			}
		}

		public float cameraRotate { get; set; }

		public void OnSceneChange()
		{
		}

		/// <summary>
		/// Half the drawn width: each quad edge reaches thickness on both sides of the path, so 10
		/// gives a 20-unit-wide line.
		/// </summary>
		[SerializeField]
		private float _thickness = 10;

		public float thickness
		{
			get
			{
				return _thickness;
			}
			set
			{
				if (!value.Equals(_thickness)) {
					_thickness = value;
					SetVerticesDirty();
				}
			}
		}

		[SerializeField]
		private Sprite _sprite;

		public Sprite sprite
		{
			get
			{
				return _sprite;
			}
			set
			{
				if (_sprite != value) {
					_sprite = value;
					SetMaterialDirty();
					SetVerticesDirty();
				}
			}
		}

		/// <summary>
		/// Selects clipping in OnPopulateMesh: Rect clips to the graphic's rect, Round to the
		/// circle inscribed in it, and any other value draws segments unclipped.
		/// </summary>
		public ImageShape shape;

		/// <summary>
		/// interval throttles Tick in the units of its now argument. threshold is the movement,
		/// compared squared, that forces a new search for an unchanged destination. minDistance
		/// clears the path when the entity is that close to it.
		/// </summary>
		public float interval = 1;

		public float threshold = 1;

		public float minDistance = 10;

		public override Material material
		{
			get
			{
				if (m_Material != null)
					return m_Material;

				if (_sprite != null && _sprite.associatedAlphaSplitTexture != null)
					return Image.defaultETC1GraphicMaterial;

				return defaultMaterial;
			}

			set => base.material = value;
		}


		public override Texture mainTexture
		{
			get
			{
				if (_sprite == null)
					return s_WhiteTexture;

				return _sprite.texture;
			}
		}

		[SerializeField]
		private MapControl_Dll _control;

		/// <summary>
		/// OnPopulateMesh calls into _control for every path point, so a MapControl_Dll must be
		/// assigned or present on a parent before a path is drawn.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();

			if (!_control) 
				_control = GetComponentInParent<MapControl_Dll>();
		}

		private NavCppPath[] _paths;
		private double _prevTime;
		private Vector3 _prevDst;
		private Vector3 _prevSrc;

		void ITicker.Tick(double now)
		{
			var target = SceneCenter.followTarget as IModelEntity;
			if (target == null)
				return;
			var scene = target.navScene;
			if (scene == null)
				return;

			// With interval 1, a tick at 10.5 after one handled at 10.0 returns here. _prevTime is
			// set right after, so every later early return still counts as a handled tick.
			if (now - _prevTime < this.interval)
				return;
			_prevTime = now;

			var source = target.position;

			if (!PathGuideManager.TryFindLocation(GuideType.Map, out Vector3 destiny)) {
				if (_paths != null) {
					_paths = null;
					SetVerticesDirty();
				}
				_prevTime = now;
				return;
			}

			//! 两个点之间的距离小于minDistance就不算路径
			if ((source - destiny).sqrMagnitude < minDistance.Sqr()) {
				if (_paths != null) {
					_paths = null;
					SetVerticesDirty();
				}
				_prevTime = now;
				return;

			}

			//! 只有目标点变化或者移动距离超过阈值才查找路径
			if (destiny == _prevDst) {
				// With threshold 1, a move of 0.5 gives 0.25, fails the test and skips the search.
				// A NaN displacement also fails the negated comparison and is skipped.
				var displacement = (source - _prevSrc).ToVec2();
				if (!(displacement.sqrMagnitude >= threshold.Sqr())){
					_prevTime = now;	
					return;
				}
			}
			// The query is recorded before searching, so a failed search is not retried until the
			// destination changes or the entity moves again.
			_prevDst = destiny;
			_prevSrc = source;

			var context = new PathFindContext() {
				source = source,
				destiny = destiny,
				radius = target.radius,
				loopAdd = target.data.pathFindLoopAdd
			};

			// FindPath writes straight into _paths; on a Failure flag the mesh is rebuilt from
			// whatever it left there.
			var result = scene.FindPath(context, out _paths);
			if ((result & PathFoundResult.Failure) != 0) {
				SetVerticesDirty();
				_prevTime = now;	
				return;
			}
			if (_paths == null){
				_prevTime = now;	
				return;
			}
			
			SetVerticesDirty();
			_prevTime = now;
			return;
		}

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			toFill.Clear();

			if (!_sprite)
				return;
			if (_paths == null || _paths.Length == 0)
				return;
			var rect = GetPixelAdjustedRect();

			var pivot = this.rectTransform.pivot;

			//模型的中心坐标
			var off = rect.size;
			// off becomes the pivot's position inside the rect: size 200x100 with pivot (0.5,0.5)
			// gives (100,50).
			off.x *= pivot.x;
			off.y *= pivot.y;

			//模型的左下角相对于其中心坐标的偏移量
			var offset = this.offset - off;

			using var temp = new RecycleListVO<Vector3>();

			var pointList = temp.list;

			for (int l = 0; l < _paths.Length; l++) {
				var path = _paths[l];
				Vector3 prev = Vector3.zero;
				// Equal consecutive points inside one path are skipped; prev restarts at zero for
				// each path, and the quad loop below also drops a point equal to its predecessor.
				for (int i = 0; i < path.paths.Length; i++) {
					Vector3 point = path.paths[i].ToVec3();

					_control.TryWorld2Map(point, out Vector2 p);

					Vector3 pos = p - offset + rect.position;

					if (pointList.Count == 0)
					{
						pointList.Add(pos);
						prev = pos;
					}
					else
					{
						if (pos == prev)
							continue;
						pointList.Add(pos);
						prev = pos;
					}
				}
			}

			if (pointList.Count <= 1)
				return;

			// UV corners follow the vertex order used below (bottom-left, top-left, top-right,
			// bottom-right), so the whole sprite stretches over every segment quad.
			var uv = Component_Sprites.GetOuterUV(_sprite);
			var verts = VectorMath.verts;
			var vertex = VectorMath.vertex;
			var vertexUV = VectorMath.uvs;

			vertexUV[0] = new Vector2(uv.x, uv.y);
			vertexUV[1] = new Vector2(uv.x, uv.w);
			vertexUV[2] = new Vector2(uv.z, uv.w);
			vertexUV[3] = new Vector2(uv.z, uv.y);

			var prevSrc = Vector3.zero;
			var prevDst = Vector3.zero;
			var isFirst = false;

			//绘制两端圆圈的时候用
			var center = rect.position + rect.size * 0.5f;
			var min = rect.width > rect.height ? rect.height : rect.width;
			var radius = min * 0.5f;


			for (int i = 0; i < pointList.Count; i++) {
				var point = pointList[i];
				if (i == 0) {
					prevSrc = point;
					continue;
				}
				if (point == prevSrc)
					continue;
				
				var n = point - prevSrc;
				var axis = n.normalized;
				//首尾两点不能用combine
				//非首尾两点重合的时候需要进行特殊处理
				if (i != pointList.Count - 1) {
					var nextNormal = pointList[i + 1] - point;
					var nextAxis = nextNormal.normalized;
					var combine = axis + nextAxis;
					axis = combine.normalized;
				}
				// Rotates the direction 90 degrees counterclockwise and scales it to thickness.
				axis = new Vector3(-axis.y, axis.x, 0) * thickness;

				if (!isFirst) {
					prevDst = axis;
					isFirst = true;
				}

				var a = (Vector2)prevSrc;
				var b = (Vector2)point;

				bool valid;
				switch (this.shape) {
				case ImageShape.Rect:
					valid = AddjustRectSegment(rect, ref a, ref b);
					break;
				case ImageShape.Round:
					valid = AddjustRoundSegment(center, radius, ref a, ref b);
					break;
				default:
					valid = true;
					break;
				}

				// The start edge uses the previous segment's axis and the end edge the current
				// one; prevDst and prevSrc advance even when clipping drops the segment.
				if (valid) {
					verts[0] = new Vector3(a.x, a.y) - prevDst;
					verts[1] = new Vector3(a.x, a.y) + prevDst;
					verts[2] = new Vector3(b.x, b.y) + axis;
					verts[3] = new Vector3(b.x, b.y) - axis;
					for (int j = 0; j < 4; j++) {
						var v = vertex[j];
						v.position = verts[j];
						v.uv0 = (Vector4)vertexUV[j];
						v.color = this.color;
						vertex[j] = v;
					}

					toFill.AddUIVertexQuad(vertex);
				}

				prevDst = axis;
				prevSrc = point;
			}
		}

		/// <summary>
		/// Both ends inside the circle keep the segment. Otherwise the intersect result is read as
		/// bits: bit 1 replaces the start with c, bit 2 replaces the end with d, and zero drops the
		/// segment.
		/// </summary>
		private static bool AddjustRoundSegment(Vector2 center,float r,ref Vector2 a,ref Vector2 b)
		{
			var start = (a - center).sqrMagnitude;
			var end = (b - center).sqrMagnitude;

			if (start <= r.Sqr() && end <= r.Sqr())
				return true;
			
			var type = LineMath2F.SegmentCircleIntersect(a, b, center, r,out Vector2 c,out Vector2 d);
			if (type == 0)
				return false;

			if ((type & 1) != 0)
				a = c;
			if ((type & 2) != 0)
				b = d;
			return true;
		}

		/// <summary>
		/// Both ends inside keep the segment. Otherwise the left, top, right and bottom edges are
		/// tried in order, and the first crossing replaces b when a is inside, or a otherwise; no
		/// crossing drops it.
		/// </summary>
		private static bool AddjustRectSegment(Rect rect,ref Vector2 a,ref Vector2 b)
		{
			var a1 = rect.Contains(a);
			var b1 = rect.Contains(b);
			if (a1 && b1)
				return true;

			if (LineMath2F.SegmentsIntersect(a, b, new Vector2(rect.x, rect.y), new Vector2(rect.x, rect.yMax), out Vector2 e)
			    || LineMath2F.SegmentsIntersect(a, b, new Vector2(rect.x, rect.yMax), new Vector2(rect.xMax, rect.yMax), out e)
			    || LineMath2F.SegmentsIntersect(a, b, new Vector2(rect.xMax, rect.yMax), new Vector2(rect.xMax, rect.y), out e)
			    || LineMath2F.SegmentsIntersect(a, b, new Vector2(rect.xMax, rect.y), new Vector2(rect.x, rect.y), out e)) {

				if (a1) {
					b = e;
				} else {
					a = e;
				}
				return true;
			}

			return false;
		}

		public void CalculateLayoutInputHorizontal()
		{
		}

		public void CalculateLayoutInputVertical()
		{
		}

		/// <summary>
		/// Sprite pixels per unit over the canvas reference, each defaulting to 100: a sprite at
		/// 200 on a canvas at 100 gives 2, halving the preferred size.
		/// </summary>
		public float pixelsPerUnit
		{
			get
			{
				float spritePixelsPerUnit = 100;
				if (_sprite)
					spritePixelsPerUnit = _sprite.pixelsPerUnit;

				float referencePixelsPerUnit = 100;
				if (canvas)
					referencePixelsPerUnit = canvas.referencePixelsPerUnit;

				return spritePixelsPerUnit / referencePixelsPerUnit;
			}
		}

		protected override void UpdateMaterial()
		{
			base.UpdateMaterial();
			if (!sprite) {
				canvasRenderer.SetAlphaTexture(null);
				return;
			}

			var texture = sprite.associatedAlphaSplitTexture;
			if (!texture)
				return;

			canvasRenderer.SetAlphaTexture(texture);
		}

		public float minWidth
		{
			get
			{
				return 0;
			}
		}

		public float preferredWidth
		{
			get
			{
				if (!_sprite)
					return 0;
				return _sprite.rect.size.x / this.pixelsPerUnit;
			}
		}

		public float flexibleWidth
		{
			get
			{
				return -1;
			}
		}

		public float minHeight
		{
			get
			{
				return 0;
			}
		}

		public float preferredHeight
		{
			get
			{
				if (!_sprite)
					return 0;
				return _sprite.rect.size.y / this.pixelsPerUnit;
			}
		}

		public float flexibleHeight
		{
			get
			{
				return -1;
			}
		}

		public int layoutPriority
		{
			get
			{
				return 0;
			}
		}
	}
}
