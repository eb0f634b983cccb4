/*
 * Picks a random offset inside the box from minArea to maxArea, adds offset, turns it by the
 * bullet's heading toward its destination, then applies it to the position and/or destination by
 * the calcMode bits; it finishes on its first update.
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
	public sealed class BulletPosition_Area : BulletAction {
		public BulletCalcMode calcMode;
		public Vector3        minArea;
		public Vector3        maxArea;
		public Vector3        offset;
		public bool           bindScreen;

		protected override void OnStart(BulletInput input, BulletOutput output) {
			var seq       = input.bullet;
			var pos       = seq.position;
			var direction = seq.destinty - pos;
			var angle     = direction.CalcOrientation();
			var host      = input.host;

			// A NaN heading falls back to 0 so the offset is still turned by a valid angle.
			if (float.IsNaN(angle))
				angle = 0;

			var offsetRand = default(Vector3);
			// Each axis draws its own random number, so min (-1,0,0) and max (1,0,2) give x
			// anywhere in -1..1 and z in 0..2 independently.
			for (var i = 0; i < 3; i++)
				offsetRand[i] = Mathf.Lerp(minArea[i], maxArea[i], host.nextRandom);

			offsetRand += offset;
			Rotate(ref offsetRand, angle);

			// Bit 1 moves the bullet and bit 2 shifts its destination; a mode of 3 does both with
			// the same offset.
			if ((((int) calcMode & 1)) != 0) // 改变子弹位置
				seq.MoveTo(pos + offsetRand);

			if ((((int) calcMode & 2)) != 0)
				seq.destinty += offsetRand;

			var data = GetContext<DefaultContext>(input);
			data.status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output) {
			var data = GetContext<DefaultContext>(input);
			return data.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
		}
	}
}
