/*
 * Draws a jagged bolt with a LineRenderer, from this object's position raised by yOffset to a
 * target point. The path comes from recursive midpoint displacement: each segment's midpoint is
 * moved by a random amount that halves at each level, and the splitting stops once that amount
 * drops below detail. Update redraws at most once per interval seconds, and only while the time
 * scale is above zero, so a paused game keeps the last bolt.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.mono.fx
{
	/// <summary>
	/// 闪电
	/// 
	/// 方法：
	/// 设置终点位置：endPos
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(LineRenderer))]
	public abstract class Lighten_Dll : MonoBehaviour {
		/// <summary>
		/// 细节值
		/// 越低锯齿越多，但效果更逼真
		/// 高于1时将引起光线曲折   
		/// </summary>
		public float detail = 0.1f;
		/// <summary>
		/// 光线间隔
		/// </summary>
		public float displacement = 1.5f;

		public float yOffset;

		private LineRenderer _lineRender;
		private List<Vector3> _linePosList;
		/// <summary>
		/// Seconds between redraws; zero redraws every frame.
		/// </summary>
		public float interval;

		public UnityEngine.Transform endPosition;

		public bool fixMode;

		/// <summary>
		/// 终点位置
		/// </summary>
		public Vector3 endPos {
			get {
				return _endPos;
			}
			set {
				_endPos = value;
				// Once this is set, the explicit value wins over endPosition from then on.
				_endPosSet = true;
			}
		}

		private Vector3 _endPos;
		private bool _endPosSet;

		protected void Awake()
		{
			_lineRender = GetComponent<LineRenderer>();
			_linePosList = new List<Vector3>();
		}

		private float _updateTime;

		protected void Update()
		{
			// The lower bound keeps recursion shallow: displacement 1.5 halves to 0.75, 0.375,
			// 0.1875, then 0.09375, which is under 0.1, so four levels give 16 segments.
			if (detail < 0.1f) {
				detail = 0.1f;
			}

			_linePosList.Clear();

			// In edit mode without a target transform nothing is drawn.
			if (!UnityEngine.Application.isPlaying && !endPosition) {
				return;
			}

			float now = UnityEngine.Time.time;
			if (now - _updateTime < interval) return;
			_updateTime = now;

			if (UnityEngine.Time.timeScale > 0.00001f) {
				Vector3 dest_pos = dst_pos;
				Vector3 startPos = transform.position + Vector3.up * yOffset;
				collect_line_pos(startPos, dest_pos, displacement);
				// collect_line_pos records only segment starts, so the end point is appended here.
				_linePosList.Add(dest_pos);

				_lineRender.positionCount = _linePosList.Count;
				for (int i = 0, n = _linePosList.Count; i < n; i++) {
					_lineRender.SetPosition(i, _linePosList[i]);
				}
			}
		}

		/// <summary>
		/// 目标点
		/// </summary>
		private Vector3 dst_pos {
			get {
				return endPosition && !_endPosSet ? endPosition.position : endPos;
			}
		}

		/// <summary>
		/// 迭代出光线的所有节点
		/// </summary>
		/// <param name="startPos"></param>
		/// <param name="destPos"></param>
		/// <param name="displace"></param>
		private void collect_line_pos(Vector3 startPos, Vector3 destPos, float displace)
		{
			if (displace < detail) {
				_linePosList.Add(startPos);
			}
			else {
				Vector3 mid = default(Vector3);//中点
				for (int i = 0; i < 3; i++) {
					float middle =
						(startPos[i] + destPos[i]) / 2;
					// Offsets each axis by a random amount in the range [-displace/2, displace/2).
					middle += (Random.value - 0.5f) * displace;
					mid[i] = middle;
				}
				//迭代
				collect_line_pos(startPos, mid, displace / 2);
				collect_line_pos(mid, destPos, displace / 2);
			}
		}
	}
}
