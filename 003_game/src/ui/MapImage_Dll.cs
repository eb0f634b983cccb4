/*
 * Shows a map sprite that scrolls with the followed entity and rotates by the camera angle inside
 * its rect. When follow is set, Tick turns the entity's world position into a map point through
 * the camera controller and stores it in _offset. It then redraws and passes the position on to
 * the parent MapControl_Dll. OnPopulateMesh turns the sprite quad by _cameraRot around the rect
 * center and clips it to the rect when a corner sticks out. It keeps the drawn outline in
 * _contours for raycast hits. The coordinator methods convert between world and rect-local points
 * with the same offset and rotation.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.cam;
using game.manager;
using pure.ticker;
using pure.ui;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.utils.polygen;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Component_Sprites = UnityEngine.Sprites.DataUtility;

namespace game.ui
{
	public abstract class MapImage_Dll : ImageCore,IImage,IMapControl,ITicker,IMapCoordinatorRetriever
	{
		public bool follow;

		[SerializeField]
		private float _cameraRot;

		[SerializeField]
		private Vector2 _offset;

		private MapControl_Dll _map;

		void ITicker.Tick(double now)
		{
			if (!follow)
				return;

			var cam = SceneCenter.camCtrl;
			if (cam == null)
				return;
			var target = SceneCenter.followTarget as IModelEntity;
			if (target == null)
				return;
			var world = target.position;
			var mapPoint = cam.World2Map(world);
			
			if (mapPoint == _offset)
				return;
			_offset = mapPoint;
			
			var spr = this.activeSprite;
			if (spr)
			{
				var size = spr.rect.size;
				var padding = Component_Sprites.GetPadding(spr);
				var width = size.x - padding.x - padding.z;
				var height = size.y - padding.y - padding.w;
				
				// Padding is left, bottom, right, top: a 512x512 sprite without padding has center
				// (256,256), so map point (300,200) becomes _offset (44,-56).
				var center = new Vector3(width * 0.5f, height * 0.5f);

				_offset -= (Vector2) center;
			}

			this.SetLayoutDirty();
			this.SetVerticesDirty();

			if (_map && _map.TryWorld2Map(world, out Vector2 position))
				_map.SetOffset(position);
		}

		/// <summary>
		/// Ignored; this image's offset comes only from Tick.
		/// </summary>
		Vector2 IMapControl.offset
		{
			set
			{
			}
		}

		float IMapControl.cameraRotate
		{
			set
			{
				// Changes below 0.001 degrees are ignored to avoid needless rebuilds.
				if (Mathf.Abs(_cameraRot - value) > 0.001f)
				{
					_cameraRot = value;
					this.SetVerticesDirty();
					this.SetLayoutDirty();
				}
			}
		}

		void IMapControl.OnSceneChange()
		{
		}

		/// <summary>
		/// Continuing the 512 example with rotation 0 and rect center (0,0), (300,200) minus
		/// (44,-56) minus (256,256) lands at (0,0), so the followed point sits at the rect center.
		/// Without a sprite the raw map point is returned.
		/// </summary>
		bool IMapCoordinatorRetriever.TryWorldToScreen(ICameraControl cam, Vector3 world, out Vector2 screen)
		{
			screen = cam.World2Map(world);

			var spr = this.activeSprite;
			if (spr)
			{
				var size = spr.rect.size;
				var padding = Component_Sprites.GetPadding(spr);
				var width = size.x - padding.x - padding.z;
				var height = size.y - padding.y - padding.w;

				var spriteCenter = new Vector3(width * 0.5f, height * 0.5f);
				var rect = this.GetPixelAdjustedRect();
				var rectCenter = rect.center;
				screen = rotate(screen - _offset - (Vector2) spriteCenter, Vector2.zero, _cameraRot) + rectCenter;
			}

			return true;
		}

		/// <summary>
		/// Undoes TryWorldToScreen by rotating by the negated angle and re-adding sprite center and
		/// _offset; with no camera the map point becomes the world point with z 0.
		/// </summary>
		bool IMapCoordinatorRetriever.TryScreenToWorld(ICameraControl cam, Vector2 screen, out Vector3 world)
		{
			var spr = this.activeSprite;
			if (spr)
			{
				var size = spr.rect.size;
				var padding = Component_Sprites.GetPadding(spr);
				var width = size.x - padding.x - padding.z;
				var height = size.y - padding.y - padding.w;
				
				var spriteCenter = new Vector3(width * 0.5f, height * 0.5f);
				var rectCenter = GetPixelAdjustedRect().center;
				var mapPoint = rotate(screen - rectCenter, Vector2.zero, -_cameraRot) + (Vector2) spriteCenter;

				mapPoint += _offset;

				screen = mapPoint;
			}

			if (cam != null) {
				world = cam.Map2World(screen);
			} else
				world = screen;
			return true;
		}
		
		/// <summary>
		/// Outline of the last built mesh in rect-local coordinates.
		/// </summary>
		private readonly List<Vector3> _contours = new List<Vector3>();

		/// <summary>
		/// Bounding box of the unpadded sprite rect rotated about its center: 100x50 at 90 degrees
		/// reports 50x100, 100x100 at 45 degrees about 141x141.
		/// </summary>
		private Vector2 calc_prefer_size()
		{
			var spr = this.activeSprite;
			if (!spr)
				return Vector2.zero;

			var size = spr.rect.size;
			var padding = Component_Sprites.GetPadding(spr);
			var width = size.x - padding.x - padding.z;
			var height = size.y - padding.y - padding.w;
			
			var rect = new Vector4(0, 0, 0 + width, 0 + height);

			var verts = VectorMath.verts;
			verts[0] = new Vector3(rect.x, rect.y);
			verts[1] = new Vector3(rect.x, rect.w);
			verts[2] = new Vector3(rect.z, rect.w);
			verts[3] = new Vector3(rect.z, rect.y);

			var center = new Vector3(width * 0.5f, height * 0.5f);

			for (int i = 0; i < 4; i++)
				verts[i] = rotate(verts[i], center, _cameraRot);
			var boundary = RectMath2F.CaculateBoundary(verts);
			return boundary.size;
		}

		public override float preferredWidth
		{
			get
			{
				var size = calc_prefer_size();
				return size.x;
			}
		}

		public override float preferredHeight
		{
			get
			{
				var size = calc_prefer_size();
				return size.y;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			_map = GetComponentInParent<MapControl_Dll>();
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();

			var spr = this.activeSprite;
			if (!spr)
				return;
			var verts = VectorMath.verts;
			var context = new CalcContext() {
				sprPadding = Component_Sprites.GetPadding(spr),
				sprOuter = Component_Sprites.GetOuterUV(spr),
				sprSize = spr.rect.size,
				rect = this.GetPixelAdjustedRect(),
			};
			calc_rotated_verts(verts, ref context);
			_contours.Clear();
			var cut = need_cut(verts, ref context);
			// Nothing sticks out, so the full sprite is drawn as two triangles with outer UVs.
			if (!cut) {
				var uvs = VectorMath.uvs;
				var sprOuter = context.sprOuter;

				uvs[0] = new Vector2(sprOuter.x, sprOuter.y);
				uvs[1] = new Vector2(sprOuter.x, sprOuter.w);
				uvs[2] = new Vector2(sprOuter.z, sprOuter.w);
				uvs[3] = new Vector2(sprOuter.z, sprOuter.y);

				vh.Clear();

				var color32 = (Color32) this.color;
				for (int i = 0; i < 4; i++) {
					vh.AddVert(verts[i], color32, uvs[i]);
					_contours.Add(verts[i]);
				}

				vh.AddTriangle(0, 1, 2);
				vh.AddTriangle(2, 3, 0);
				return;
			}
			
			// The clipped outline is the overlap of two convex shapes, so a fan from vertex 0
			// covers it: n points give n-2 triangles.
			calc_coutours(verts, ref context);

			for (int i = 0; i < _contours.Count; i++) {
				var position = _contours[i];
				var uv = calc_uv(position, context);
				vh.AddVert(_contours[i], this.color, uv);
			}

			for (int i = 1; i < _contours.Count - 1; i++) {
				vh.AddTriangle(0, i, i + 1);
			}
		}

		/// <summary>
		/// Reverses calc_rotated_verts to get sprite pixel coordinates, then lerps across outer
		/// UVs; in the 512 example the rect center maps to (300,200), giving u = 300/512 of the
		/// way.
		/// </summary>
		private Vector2 calc_uv(Vector3 position,CalcContext ctx)
		{
			var sprSize = ctx.sprSize;
			var sprOuter = ctx.sprOuter;
			var spePadding = ctx.sprPadding;

			var width = sprSize.x - spePadding.x - spePadding.z;
			var height = sprSize.y - spePadding.y - spePadding.w;
			
			var spriteCenter = new Vector3(width * 0.5f, height * 0.5f);
			var offset = (Vector3) _offset;
			var rectCenter = (Vector3) ctx.rect.center;
			position = rotate(position - rectCenter, Vector3.zero, -_cameraRot) + spriteCenter;
			position += offset;
			return new Vector2(Mathf.Lerp(sprOuter.x, sprOuter.z, position.x / width),
				Mathf.Lerp(sprOuter.y, sprOuter.w, position.y / height));
		}

		/// <summary>
		/// The clip polygon lists rect corners in the same winding as verts; the overlap points are
		/// appended to _contours in the order returned.
		/// </summary>
		private void calc_coutours(Vector3[] verts,ref CalcContext ctx)
		{
			using var polygon = new RecycleListVO<Vector2>();
			using var clip = new RecycleListVO<Vector2>();
			using var cross = new RecycleListVO<Vector2>();
			
			var left = polygon.list;
			var right = clip.list;

			foreach (var v in verts)
				left.Add(v);
			
			var rect = ctx.rect;
			var min = rect.min;
			var max = rect.max;
			
			right.Add(new Vector2(min.x, min.y));
			right.Add(new Vector2(min.x, max.y));
			right.Add(new Vector2(max.x, max.y));
			right.Add(new Vector2(max.x, min.y));

			var crossPoint = cross.list;
			PolygenUtils.Overlap(left, right, crossPoint);
			foreach (var p in crossPoint)
				_contours.Add(p);
		}

		private static bool need_cut(IEnumerable<Vector3> verts,ref CalcContext ctx)
		{
			var rect = ctx.rect;
			var lb = rect.min;
			var tr = rect.max;

			//只有锚点偏移才会导致顶点超出边界所以需要多给一个偏移值
			var offset = Vector2.one * 0.001f;

			// With rect min (0,0), a corner at x -0.0005 stays uncut while -0.002 triggers
			// clipping.
			lb -= offset;
			tr += offset;
		
			foreach (var v in verts) {
				for (int i = 0; i < 2; i++) {
					if (v[i] < lb[i] || v[i] > tr[i])
						return true;
				}
			}

			return false;
		}

		//将矩形按照角度旋转
		private void calc_rotated_verts(IList<Vector3> verts,ref CalcContext ctx)
		{
			var size = ctx.sprSize;
			var padding = ctx.sprPadding;
			var width = size.x - padding.x - padding.z;
			var height = size.y - padding.y - padding.w;
			
			var rect = new Vector4(0, 0, 0 + width, 0 + height);

			verts[0] = new Vector3(rect.x, rect.y);
			verts[1] = new Vector3(rect.x, rect.w);
			verts[2] = new Vector3(rect.z, rect.w);
			verts[3] = new Vector3(rect.z, rect.y);

			var spriteCenter = new Vector3(width * 0.5f, height * 0.5f);
			var offset = (Vector3) _offset;
			var rectCenter = (Vector3) ctx.rect.center;

			// Corners move so the map point at _offset plus sprite center becomes the origin, turn
			// by _cameraRot, then sit around the rect center.
			for (int i = 0; i < 4; i++)
				verts[i] = rotate(verts[i] - offset - spriteCenter , Vector3.zero, _cameraRot) + rectCenter;
		}

		/// <summary>
		/// Positive degrees turn clockwise in a y-up frame: (1,0) by 90 becomes (0,-1).
		/// </summary>
		private static Vector3 rotate(Vector3 v, Vector3 c, float degree)
		{
			var a = v - c;
			float rad = degree * Mathf.Deg2Rad;

			float rsin = Mathf.Sin(rad);
			float rcos = Mathf.Cos(rad);

			a = new Vector3(a.x * rcos + a.y * rsin, (-a.x * rsin) + a.y * rcos, a.z);
			return a + c;
		}

		private static Vector2 rotate(Vector2 v, Vector2 c, float degree)
		{
			var a = v - c;
			float rad = degree * Mathf.Deg2Rad;

			float rsin = Mathf.Sin(rad);
			float rcos = Mathf.Cos(rad);

			a = new Vector2(a.x * rcos + a.y * rsin, (-a.x * rsin) + a.y * rcos);
			return a + c;
		}

		/// <summary>
		/// Even-odd test with a ray toward +x; the half-open y comparison counts a vertex on the
		/// ray once, and an empty outline returns false.
		/// </summary>
		private static bool inside(Vector2 p, IList<Vector3> coutours)
		{
			var isEven = 0;
			for (int i = 0, len = coutours.Count; i < len; i++) {
				var start = (Vector2) coutours[i];
				var next = (Vector2) coutours[(i + 1) % len];

				if ((start.y <= p.y && next.y > p.y) || (start.y > p.y && next.y <= p.y)) {
					if (p.x < start.x + ((p.y - start.y) / (next.y - start.y)) * (next.x - start.x))
						isEven++;
				}
			}

			return isEven % 2 == 1;
		}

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

		/// <summary>
		/// The point is converted into rect-local space to match _contours, so hits follow the
		/// clipped, rotated outline and nothing hits before the first mesh build.
		/// </summary>
		public override bool IsRaycastLocationValid(Vector2 screen, Camera cam)
		{
			if (!activeSprite)
				return false;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, screen, cam, out var localPoint))
				return false;
			return inside(localPoint, _contours);
		}

		private struct CalcContext
		{
			public Vector2 sprSize;
			public Vector4 sprOuter;
			public Vector4 sprPadding;
			public Rect rect;
		}
	}
}
