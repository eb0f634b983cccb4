/*
 * A timed buff that adds a fixed wind vector to the shared wind collection while active. The
 * vector is the normalized direction times the force; for example, dir (3, 4) with force 2 gives
 * (1.2, 1.6).
 */
using game.ai.entity;
using game.ai.personality.message;
using UnityEngine;

namespace game.ai.auxliliary {
    public sealed class AuxBuff_Windzone : TimeoutAuxiliary, IAuxBuff, IWindUnit {
        public long buffId { get; }
        public Vector2 wind { get; }

        public AuxBuff_Windzone(long id, double due, Vector2 dir, float force) : base(due) {
            this.buffId = id;
            this.wind = dir.normalized * force;
        }

        protected override void OnEnter() {
            WindCollection.Add(this);
        }

        protected override void OnExit() {
            WindCollection.Remove(this);
        }
    }
}
