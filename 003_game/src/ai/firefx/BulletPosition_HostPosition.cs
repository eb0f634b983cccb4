/*
 * Places the bullet at the host's position plus offset turned by the host's orientation, writing
 * it to the bullet's position for calcMode bit 1 and to its destination for bit 2; it finishes on
 * its first update.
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
	public sealed class BulletPosition_HostPosition : BulletAction {
		public BulletCalcMode calcMode;
		public Vector3        offset;

		protected override void OnStart(BulletInput input, BulletOutput output) {
			var seq  = input.bullet;
			var host = input.host;

			// offset is in the host's own frame, so (0,0,1) lands one unit in front of the host
			// whichever way it faces.
			var pos = host.position + VectorMath.Rotate(offset, host.orientation);

			if ((((int) calcMode & 1)) != 0) // 改变子弹位置
				seq.MoveTo(pos);

			// 释放目标
			if ((((int) calcMode & 2)) != 0)
				seq.destinty = pos;

			var data = GetContext<DefaultContext>(input);
			data.status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output) {
			var data = GetContext<DefaultContext>(input);
			return data.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
		}
	}
}
