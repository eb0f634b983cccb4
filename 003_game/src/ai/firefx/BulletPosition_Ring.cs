/*
 * Sets a bullet's place on one of numRings rings between minRadius and maxRadius: the radius comes
 * from the radius mode and the angle from the angle mode, and the result is added to the position
 * and/or destination by the calcMode bits. Bullets are grouped into rings of numBulletPerRing by
 * their index.
 */
using System;
using game.ai.entity;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.firefx {
	[Serializable]
	public sealed class BulletPosition_Ring : BulletAction {
		public BulletCalcMode   calcMode;
		public BulletRingRadiusMode radiusMode;
		public BulletRingAngleMode angleMode;
		public float                maxRadius; // 最大半径
		public float                minRadius; // 最小半径
		public int                  numRings;  // 环个数
		public int                  numBulletPerRing; // 每环子弹数目

		protected override void OnStart(BulletInput input, BulletOutput output) {
			var halo = maxRadius - minRadius;
			// Width of one ring; min 2, max 8 and 3 rings give 2.
			var unit = halo / numRings;
			float radius;
			float r2;
			float r1;
			var seq  = input.bullet;
			var host = input.host;

			switch (radiusMode) {
				case BulletRingRadiusMode.Random: // 随机
					radius = Mathf.Lerp(minRadius, maxRadius, host.nextRandom);
					break;

				case BulletRingRadiusMode.InOut: // 由内到外
					// Floored: with 2 per ring, bullet 3 gives 1, r1 = 2 + 1 * 2 = 4 and
					// r2 = 6.
					var index = Mathf.Floor(((float) seq.index) / numBulletPerRing);
					r1     = minRadius + index * unit;
					r2     = r1 + unit;
					radius = Mathf.Lerp(r1, r2, host.nextRandom);
					break;

				case BulletRingRadiusMode.OutIn: // 由外到内
					// Floored and counted from the outside: with 3 rings and 2 per ring, bullet 3
					// gives 3 - 1 = 2, so r1 = 2 + 1 * 2 = 4 and r2 = 6.
					index  = numRings - Mathf.Floor(((float) seq.index) / numBulletPerRing);
					r1     = minRadius + (index - 1) * unit;
					r2     = r1 + unit;
					radius = Mathf.Lerp(r1, r2, host.nextRandom);
					break;

				default: throw new ArgumentOutOfRangeException();
			}

			float angle;
			// numBulletPerRing must be nonzero: the integer % in the ordered modes throws on zero.
			// With 4 per ring d is 90, so bullet 5 sits at 5 % 4 * 90 = 90 degrees.
			var d = 360f / numBulletPerRing;
			switch (angleMode) {
				case BulletRingAngleMode.Random: // 随机
					angle = host.nextRandom * 360;
					break;

				case BulletRingAngleMode.ClockWise: // 顺时针
					angle = seq.index % numBulletPerRing * d;
					break;

				case BulletRingAngleMode.CountClockWise: // 逆时针
					angle = seq.index % numBulletPerRing * -d;
					break;

				default: throw new ArgumentOutOfRangeException();
			}

			// The radius starts along the forward axis and is turned by the chosen angle.
			var offset = Vector3.forward * radius;
			Rotate(ref offset, angle);

			if ((((int)calcMode) & 1) != 0) // 改变子弹位置
				seq.MoveTo(seq.position + offset);

			// 释放目标
			if ((((int)calcMode) & 2) != 0)
				seq.destinty += offset;

			var data = GetContext<DefaultContext>(input);
			data.status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output) {
			var data = GetContext<DefaultContext>(input);
			return data.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
		}
	}
}
