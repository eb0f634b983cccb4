/*
 * For a set duration of scaled time, adds a HitProof_Rebound to the host's hit-proof list and
 * watches how many hits it has taken. The node stays Active until time runs out or a hit is
 * recorded; any recorded hit ends it with Failure, which here means the rebound fired, and a quiet
 * timeout ends it with Success. The proof leaves the host when time runs out or when the context
 * is cleaned.
 */
using System;
using game.ai.entity;
using game.mono.range;
using pure.behavior;
using pure.database.tree;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.firefx {
	[Serializable]
	public sealed class FireFxAct_HitRebound : FirefxAction {
		public float         duration;
		public TimeScaleType timeScaleType;
		public SightData     sight;
		public float         stun;

		class Context : BTContext {
			internal double prevTime;
			internal double totalPass;
			HitProof_Rebound _vo;

			internal void Start(FireFxInput input, FireFxOutput output, FireFxAct_HitRebound def) {
				_vo = new HitProof_Rebound(input, output, def);
				input.host.hitProofCollection.Add(_vo);
				prevTime  = input.now;
				totalPass = 0;
			}

			internal int count => _vo == null ? 0 : _vo.hitCount;

			internal void Clear() {
				if (_vo != null) {
					_vo.Exit();
					_vo = null;
				}

				_vo = null;
			}

			protected override void Clean() {
				base.Clean();
				Clear();
			}
		}

		protected override void OnStart(FireFxInput input, FireFxOutput output) {
			var data = GetContext<Context>(input);
			data.Start(input, output, this);
			data.status = CompStatus.WAIT;
		}

		protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output) {
			var data = GetContext<Context>(input);
			if (data.status == CompStatus.WAIT) {
				if (input.TimeUp(timeScaleType, duration, ref data.prevTime, ref data.totalPass)) {
					data.status = data.count > 0 ? CompStatus.FAILURE : CompStatus.COMPLETE; // 失败代表释放成功
					data.Clear();
				}

				// Checked on every update, so a hit before time runs out ends the node at once;
				// the proof then stays on the host until time runs out or Clean runs.
				if (data.count > 0)
					data.status = CompStatus.FAILURE;
			}

			return data.status == CompStatus.WAIT ? BehaviorStatus.Running :
				data.status == CompStatus.FAILURE ? BehaviorStatus.Failure :
				BehaviorStatus.Success;
		}
	}
}
