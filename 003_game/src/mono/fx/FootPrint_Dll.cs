/*
 * Leaves a trail of fading footprint quads on one runtime mesh. A caller switches running on,
 * which registers the component for ticking, then feeds positions to AddPoint. Each point far
 * enough from the last one becomes a quad, placed on the left and right sides in turn. Every Tick
 * fades prints by age, drops expired ones and refreshes the mesh: geometry is rebuilt only when
 * the set of prints changed, but colors are rewritten every time. Once running is off and every
 * print has faded, Tick returns the object to GameObjectPool.
 */
using pure.assetdb;
using game.physic;
using pure.utils.mathTools;
using pure.utils.memory;
using System;
using System.Collections.Generic;
using pure.database;
using pure.refactor;
using game.manager;
using game.mono.mono;
using UnityEngine;

using Object = UnityEngine.Object;

namespace game.mono.fx
{
	[UnityEngine.RequireComponent(typeof(UnityEngine.MeshRenderer), typeof(UnityEngine.MeshFilter))]
	public abstract class FootPrint_Dll : TickableMono
	{
		/// <summary>
		/// Peak opacity; a print's vertex alpha falls linearly from this value to zero over
		/// duration seconds.
		/// </summary>
		public float alpha = 0.5f;
		public float duration = 0.5f;
		public Vector2 size = new Vector2(0.1f, 0.1f);

		public int maxCount = 100;
		/// <summary>
		/// Degrees; each print is turned half of this toward its own side, so left and right prints
		/// splay apart.
		/// </summary>
		public float angle = 30f;
		/// <summary>
		/// Sideways distance between the two feet; each print is shifted half of it off the walking
		/// line.
		/// </summary>
		public float width = 0.2f;
		/// <summary>
		/// Minimum horizontal distance from the previous print before AddPoint places a new one.
		/// </summary>
		public float length = 1f;

		private UnityEngine.Mesh _mesh;

		public UnityEngine.Material material;
		public int navLayer;

		/// <summary>
		/// Set when prints are added or removed; rebuild_mesh then regenerates vertices, UVs and
		/// indices instead of only colors.
		/// </summary>
		private bool _vertexDirty = false;
		private Vector3 _prev;

		private UnityEngine.MeshRenderer _renderer;
		private UnityEngine.MeshFilter _filter;
		private IPhysicScene _scene;
		/// <summary>
		/// Its parity picks the side of the next print: even values give +1, odd values give -1.
		/// </summary>
		private int _step;
		private bool _running = false;

		/// <summary>
		/// Corner UVs in the same order as v0..v3 of each print.
		/// </summary>
		private static readonly Vector2[] uv_arrays = new Vector2[]
		{
			new Vector2(0, 0),
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0)
		};

		struct foot_print {
			internal double start;
			internal float alpha;
			internal Vector3 v0, v1, v2, v3;
			internal Vector3 position;
		}

		private UnsafeRepeatList<foot_print> _foots = new UnsafeRepeatList<foot_print>(100);

		#region Public

		public bool running {
			get { return _running; }
			set {
				if (_running != value) {
					_running = value;
					if (_running) {
						AddToManager();
						// Prints store surface positions as local mesh vertices, so this transform
						// offset lifts the whole trail 0.15 above them.
						transform.position=new Vector3(0,0.15f,0);
					}
				}
			}
		}

		public bool Empty()
		{
			return _foots.Count == 0;
		}

		public int Count { get { return _foots.Count; } }

		#endregion

		#region Unity messages

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!_renderer) {
				_renderer = GetComponent<UnityEngine.MeshRenderer>();
			}

			if (!_filter) {
				_filter = GetComponent<UnityEngine.MeshFilter>();
			}

			_foots.Capacity = maxCount;
		}

		private void ensure_scene()
		{
			if (_scene != null) return;
			// Leaves _scene null if no navigator exists for navLayer; the lookup is then retried
			// on the next Tick.
			EntityManager.TryGetNavigator((short)navLayer, out _scene);
		}

		public override void Tick(double now)
		{
			ensure_scene();
			rebuild_mesh(now);

			// Pooling waits for both conditions, so prints still fading after running turns off
			// keep rendering.
			if (!running && _foots.Count == 0) {
				GameObjectPool.Back(gameObject);
			}
		}

		public unsafe void AddPoint(double now, Vector3 position, float rotate)
		{
			fixed (foot_print* foots = _foots.FixBlock()) {
				var v = position;
				// _scene is only filled in Tick, so points added before the first Tick fall back
				// to the fixed height 0.01.
				if (_scene != null)
					v = _scene.GetSurface(v);
				else
					v.y = 0.01f;
				// Compares squared horizontal distances; with length 1, a move of 0.8 is ignored
				// and a move of 1.2 places a print.
				if (VectorMath.ToVec2(v - _prev).sqrMagnitude > FloatMathExtensions.Sqr(length)) {
					float sides = _step++ % 2 == 0 ? 1 : -1;
					var print = _foots.Add();
					print->start = now;
					print->alpha = 1;
					print->position = v;
					//计算四个顶点

					//半脚的大小
					float x = size.x * .5f;
					float y = size.y * .5f;
					//主轴
					Vector3 npos;
					if (_foots.Count > 1) {
						// Add has already counted the new print, so these are the new and previous
						// positions, and their flattened, normalized difference is the walking
						// direction.
						npos = _foots[_foots.Count - 1]->position - _foots[_foots.Count - 2]->position;
						npos = VectorMath.ToVec3(VectorMath.ToVec2(npos)).normalized;
					} else {
						// The first print has no predecessor, so the caller's rotate angle applied
						// to forward gives the direction.
						npos = VectorMath.Rotate(Vector3.forward, rotate);
					}
					//侧边偏移
					Vector3 roffset = VectorMath.Rotate(npos, angle * .5f * sides);
					//侧边半边
					Vector3 rdir = VectorMath.ToVec3(VectorMath.ToVec2(roffset).GetPerp()).normalized;
					//偏移部分
					Vector3 r = npos;
					// Perpendicular of the walking direction scaled by -sides * width / 2; with
					// width 0.2 this moves the print 0.1 to one side, and the next print goes to
					// the other side.
					r = VectorMath.ToVec3(VectorMath.ToVec2(r).GetPerp()).normalized;
					r *= -sides * width * .5f;
					// Corners lie half the size along rdir and roffset around v + r; with size 0.1
					// by 0.1 each half extent is 0.05.
					print->v0 = v - rdir * x - roffset * y + r;
					print->v1 = v - rdir * x + roffset * y + r;
					print->v2 = v + rdir * x + roffset * y + r;
					print->v3 = v + rdir * x - roffset * y + r;
					_prev = v;
					_vertexDirty = true;
				}
			}
		}

		/// <summary>
		/// 根据数据重新生成顶点
		/// </summary>
		private unsafe void rebuild_mesh(double now)
		{
			if (_foots.Count == 0) {
				return;
			}

			fixed (foot_print* foots = _foots.FixBlock()) {
				int n;
				//透明度检测和清理
				for (int i = 0; i < _foots.Count; i++) {
					foot_print* fp = _foots[i];

					// Linear fade by age: with duration 0.5 and alpha 0.5, a print aged 0.25 gets
					// 0.5 * 0.5 = 0.25, and past duration the value turns negative.
					float a = (float)(1 - (now - fp->start) / duration);
					fp->alpha = a * alpha;
					if (fp->alpha < 0) {
						fp->alpha = 0;
						// The faded entry is shifted out and the mesh is marked for a full
						// rebuild.
						_foots.Shift();
						_vertexDirty = true;
					}
				}

				n = _foots.Count;
				// With nothing left, the mesh is emptied so no stale quads stay visible.
				if (n == 0) {
					if (_mesh) {
						if (_mesh.vertexCount > 0) {
							_mesh.Clear(false);
						}
					}

					_foots.Clear();
					return;
				}

				n = _foots.Count;

				if (!_mesh) {
					_mesh = new UnityEngine.Mesh {
						name = "__FOOT_PRINT_RUNTIME_MESH__"
					};
					// Created lazily and handed to the filter once; later rebuilds reuse it.
					_filter.sharedMesh = _mesh;
				}

				if (_vertexDirty) {
					_mesh.Clear();
					using (var vertexs = new RecycleListVO<Vector3>())
					using (var uvs = new RecycleListVO<Vector2>())
					using (var indics = new RecycleListVO<int>()) {
						var vArray = vertexs.list;
						var uvArray = uvs.list;
						var dArray = indics.list;
						for (int i = 0; i < n; i++)
						{
							foot_print* fp = _foots[i];
							vArray.Add(fp->v0);
							vArray.Add(fp->v1);
							vArray.Add(fp->v2);
							vArray.Add(fp->v3);
							uvArray.AddRange(uv_arrays);
							// Each print owns four consecutive vertices starting at h; the
							// triangles h,h+2,h+1 and h,h+3,h+2 cover its quad.
							var h = i * 4;
							dArray.Add(h);
							dArray.Add(h + 2);
							dArray.Add(h + 1);
							dArray.Add(h);
							dArray.Add(h + 3);
							dArray.Add(h + 2);
						}

						_mesh.SetVertices(vArray);
						_mesh.SetUVs(0, uvArray);
						_mesh.SetIndices(dArray, MeshTopology.Triangles, 0, true);
						_vertexDirty = false;
					}
				}
				// Colors are rewritten every tick, even when geometry is unchanged, because alpha
				// changes with age; each print gets four colors to match its vertices.
				using (var colors = new RecycleListVO<UnityEngine.Color>()) {
					var colorArray = colors.list;
					for (int i = 0; i < n; i++)
					{
						foot_print* fp = _foots[i];
						UnityEngine.Color c = new UnityEngine.Color(1, 1, 1, fp->alpha);
						colorArray.Add(c);
						colorArray.Add(c);
						colorArray.Add(c);
						colorArray.Add(c);
					}
					_mesh.SetColors(colorArray);
				}
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Clearing on disable means a pooled object that is used again starts with no prints.
			_foots.Clear();
		}

		protected override void OnDestroy()
		{
			if (_mesh) {
				Object.DestroyImmediate(_mesh);
			}
			_mesh = null;
			_scene = null;
			base.OnDestroy();
		}
		#endregion

	}
}
