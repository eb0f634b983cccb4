/*
 * Draws a fading ribbon along a moving position as a single strip mesh. Setting running turns on
 * ticking. AddPoint appends a point each time the position moves more than length horizontally,
 * and gives the newest point left and right edges across the last segment with a random width.
 * Each Tick fades points by age, drops expired ones and rewrites vertices, UVs and colors; the
 * index buffer is rebuilt only when points were added or removed. When running is off and every
 * point has faded, the object goes back to GameObjectPool.
 */
using pure.utils.mathTools;
using pure.utils.memory;
using System;
using System.Collections.Generic;
using game.physic;
using UnityEngine;
using UnityEngine.Serialization;
using pure.database;
using pure.refactor;
using game.mono.fx;
using game.mono.mono;
using Object=UnityEngine.Object;

namespace game.mono.fx
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(UnityEngine.MeshRenderer), typeof(UnityEngine.MeshFilter))]
	public abstract class Scratch_Dll : TickableMono
	{
		public float duration = 0.5f;

		/// <summary>
		/// Ribbon width range; a new width is picked from it on every AddPoint call for the newest
		/// point.
		/// </summary>
		public Vector2 width = new Vector2(0.3f, 0.5f);

		[Range(0.1f,1f)]
		public float alpha = 0.5f;

		public float length = 1f;
		public int maxCount = 100;

		private UnityEngine.Mesh _mesh;

		[FormerlySerializedAs("meterial")]
		public Material material;
		public short navLayer;

		/// <summary>
		/// 需要重算数据
		/// </summary>
		private bool _vertexDirty = false;

		private Vector3 _prev;

		private UnityEngine.MeshRenderer _renderer;
		private UnityEngine.MeshFilter _filter;
		private bool _running = false;
		private IPhysicScene _scene;

		/// <summary>
		/// Shared scratch buffer holding one quad's six indices, refilled for each segment.
		/// </summary>
		private static readonly int[] indics = new int[6];

		struct Line {
			internal double start;
			internal float alpha;
			internal Vector3 startPos;
			internal Vector3 left;
			internal Vector3 right;
			/// <summary>
			/// U coordinate of this point's two edge vertices, alternating 0 and 1 along the strip.
			/// </summary>
			internal float v;
		}

		private UnsafeRepeatList<Line> _lines = new UnsafeRepeatList<Line>(100);

		#region public

		public bool running {
			get { return _running; }
			set {
				if (_running != value) {
					_running = value;
					if (_running) {
						AddToManager();
						// Points are stored as surface positions in local mesh space, so this
						// offset lifts the ribbon 0.15 above them.
						transform.position=new Vector3(0,0.15f,0);
					}
				}
			}
		}

		#endregion

		#region unity messages

		protected override void OnEnable()
		{
			if (!_renderer) {
				_renderer = GetComponent<MeshRenderer>();
			}

			if (!_filter) {
				_filter = GetComponent<MeshFilter>();
			}

			_lines.Capacity = maxCount;
		}

		public bool Empty()
		{
			return _lines.Count == 0;
		}

		public override void Tick(double now)
		{
			rebuild_mesh(now);
			
			if (!running && _lines.Count == 0) {
				GameObjectPool.Back(gameObject);
			}
		}

		private void ensure_scene()
		{
			if (_scene != null) return;
			// Stays null when no navigator exists for navLayer, and is looked up again on the next
			// AddPoint.
			game.manager.EntityManager.TryGetNavigator(navLayer, out _scene);
		}

		public unsafe void AddPoint(double now, Vector3 position, float rotate)
		{
			fixed (Line* lines = _lines.FixBlock()) {
				ensure_scene();
				var v = position;
				if (_scene != null)
					v = _scene.GetSurface(v);
				else
					v.y = 0;
				if (VectorMath.ToVec2(v - _prev).sqrMagnitude > FloatMathExtensions.Sqr(length)) {
					// Uses the parity of the count before adding: the first point gets 0, the
					// second 1, the third 0.
					float sign = _lines.Count % 2 == 0 ? 0 : 1;
					var l = _lines.Add();
					l->startPos = v;
					l->start = now;
					l->alpha = 1;
					l->v = sign;
					_prev = v;
					_vertexDirty = true;
				}
				//重生之前的一个线段

				if (_lines.Count < 2) {
					return;
				}

				// Pointers into the pinned block: the newest point and its predecessor.
				var current = _lines[_lines.Count - 1];
				var previur = _lines[_lines.Count - 2];
				var diff = VectorMath.ToVec2((*current).startPos - (*previur).startPos);
				// This runs even when no point was added, so the newest edges follow the live
				// position v with a fresh random width on each call; vertices are rewritten every
				// tick, so the tip moves without marking the mesh dirty.
				var w = UnityEngine.Random.Range(width.x, width.y);
				// Perpendicular of the last segment scaled to half the width; with width 0.4 each
				// edge sits 0.2 from the center.
				diff = diff.GetPerp().normalized * w * 0.5f;
				var rect = VectorMath.ToVec3(diff);
				(*current).left = v + rect;
				(*current).right = v - rect;
				// The first point has no segment of its own, so it takes the same offset when the
				// second point arrives.
				if (_lines.Count == 2) {
					(*previur).left = (*previur).startPos + rect;
					(*previur).right = (*previur).startPos - rect;
				}
			}
		}

		private unsafe void rebuild_mesh(double now)
		{
			if (_lines.Count == 0)
			{
				return;
			}
			fixed (Line* lines = _lines.FixBlock()) {
				for (int i = 0; i < _lines.Count; i++) {
					Line* l = _lines[i];

					// Linear fade by age: with duration 0.5 and alpha 0.5, a point aged 0.1 gets
					// 0.8 * 0.5 = 0.4.
					float a = (float)(1 - (now - l->start) / duration);
					l->alpha = a * alpha;
					if (l->alpha < 0) {
						_lines.Shift();
						// Stepping back makes the loop check this index again after the entry is
						// shifted out.
						i--;
						_vertexDirty = true;
					}
					else {
						_lines[i] = l;
					}
				}

				int n = _lines.Count;
				if (n == 0) {
					if (_mesh) {
						if (_mesh.vertexCount > 0) {
							_mesh.Clear(false);
						}
					}
					_lines.Clear();
					return;
				}

				n = _lines.Count;

				if (!_mesh) {
					_mesh = new UnityEngine.Mesh {
						name = "__SCRATCH_RUNTIME_MESH__"
					};
					_filter.sharedMesh = _mesh;
				}

				//生成坐标数据
				using (var vertexs = new RecycleListVO<Vector3>())
				using (var uvs = new RecycleListVO<Vector2>())
				using (var colors = new RecycleListVO<UnityEngine.Color>()) {
					var vArray = vertexs.list;
					var uvArray = uvs.list;
					var colorArray = colors.list;
					for (int i = 0; i < n; i++)
					{
						Line* l = _lines[i];
						vArray.Add(l->left);
						vArray.Add(l->right);
						uvArray.Add(new Vector2(l->v, 0));
						uvArray.Add(new Vector2(l->v, 1));
						UnityEngine.Color c = new UnityEngine.Color(1, 1, 1, l->alpha);
						colorArray.Add(c);
						colorArray.Add(c);
					}
					// A changed vertex count could leave the old index buffer pointing past the
					// new vertices, so the mesh is cleared first.
					if (_vertexDirty) {
						_mesh.Clear();
					}
					_mesh.SetVertices(vArray);
					_mesh.SetUVs(0, uvArray);
					_mesh.SetColors(colorArray);

					//生成索引
					if (_vertexDirty)
					{
						using (var indics = new RecycleListVO<int>())
						{
							var dArray = indics.list;
							// n points give n - 1 quads, each joining one point's left and right
							// vertices to the next point's; with n = 3 there are 6 vertices and 12
							// indices, and a single point gives no triangles.
							for (int i = 0; i < n - 1; i++)
							{
								var j = i * 2;
								Scratch_Dll.indics[0] = j;
								Scratch_Dll.indics[1] = j + 2;
								Scratch_Dll.indics[2] = j + 3;
								Scratch_Dll.indics[3] = j;
								Scratch_Dll.indics[4] = j + 3;
								Scratch_Dll.indics[5] = j + 1;
								dArray.AddRange(Scratch_Dll.indics);
							}
							_mesh.SetIndices(dArray.ToArray(), MeshTopology.Triangles, 0);
							_vertexDirty = false;
						}
					}
				}
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Clearing on disable means a pooled object that is used again starts with no points.
			_lines.Clear();
		}

		protected override void OnDestroy()
		{
			if (_mesh) {
				Object.DestroyImmediate(_mesh);
			}
			_mesh = null;
			base.OnDestroy();
		}
		#endregion
	}
}
