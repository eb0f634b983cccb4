/*
 * Turns the bullet's aim around its position by an angle taken from a sector of width angle
 * centred on startAngle, either spreading sibling bullets evenly or picking at random, and writes
 * the turned destination back.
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
	public sealed class BulletPosition_Sector : BulletAction {
		public float startAngle;
		public float angle;
		public BulletAngleMode angleMode;

		protected override void OnStart(BulletInput input, BulletOutput output) {
			var pos = 0f;
			var seq  = input.bullet;
			var host = input.host;

			switch (angleMode) {
				case BulletAngleMode.OneByOne: // 每个单元间隔一个角度，防止互相遮挡
					var count = seq.cntSibling; // 多少个单位同时发射的
					var d     = angle / count;
					// Centres each bullet in its slice: angle 90, 3 siblings and startAngle 0 give
					// d 30 and angles -30, 0 and 30 for indexes 0, 1 and 2.
					pos = d * seq.index + startAngle - angle * 0.5f + d * 0.5f;
					break;

				case BulletAngleMode.Random: // 随机
					pos = Mathf.Lerp(startAngle - angle * 0.5f, startAngle + angle * 0.5f, host.nextRandom);
					break;
			}

			var offset = seq.destinty - seq.position;
			Rotate(ref offset, pos);

			seq.destinty = seq.position + offset;

			var data = GetContext<DefaultContext>(input);
			data.status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output) {
			var data = GetContext<DefaultContext>(input);
			return data.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
		}
	}
}
