/*
 * Keeps the node running while the entity is being hit, and ends it once the hit sequence stops or
 * is broken out of. It succeeds at once when no hit is running or the hit is deadly. Each update
 * calls move_next, which finishes when the hit collection stops running or when try_unlock allows
 * an early break; after a break the collection is cleared.
 */
using game.ai.entity;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine.machine;
using pure.utils.animation;
using pure.utils.tween;
using game.physic;
using UnityEngine;

namespace game.ai.machine {
    public class AIAct_OnHit : CpxAction {
        public float animDuration;
        public float awayAnimDuration;
        public int maxAngles;
        public EaseType easeType;
        public float awayFlyDuration;
        public float duration;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<RpxZero>(input);

            var collection = model.hitCollection;
            if (!collection.running || collection.deadly) ctx.status = CompStatus.COMPLETE;
            else ctx.status = CompStatus.RUNING;
        }

        /// <summary>
        /// A break is allowed only for a breakable hit, outside Stun, Frozen and Kill modes, and
        /// within one frame of breakFrame: at frame 100 a breakFrame of 99 passes (difference 1)
        /// while 98 fails (difference 2). On success it marks the node done and sets the animator's
        /// Block value to 0.
        /// </summary>
        static bool try_unlock(IBTContext ctx, IModelEntity model, HitCollection hit) {
            if (!hit.breakable) return false;
            var mode = model.mode;
            switch (mode) {
                case ActionMode.Stun:
                case ActionMode.Frozen:
                case ActionMode.Kill:  return false;
            }

            var breakFrame = hit.breakFrame;
            if (model.time.frame - breakFrame > 1) return false;
            ctx.status = CompStatus.COMPLETE;
            new AnimatorSetJob().SetInt(model, AnimatorType.Block, 0);
            return true;
        }

        static void move_next(IBTContext ctx, IModelEntity model) {
            // Updates after the node has finished change nothing.
            if (ctx.status != CompStatus.RUNING) return;
            var collection = model.hitCollection;
            if (!collection.running) {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            if (try_unlock(ctx, model, collection)) model.hitCollection.Clear();
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<RpxZero>(input);
            move_next(ctx, model);
            return ctx.status.Get();
        }
    }
}
