/*
 * Base for effects that react to hits on their owner entity. Each proof records the owner's frame
 * at creation and a sight area used to test the attacker. Exit runs the subclass hook before
 * removing the proof from the owner's collection.
 */
using game.ai.firefx;
using game.mono.range;
using pure.stateMachine;

namespace game.ai.entity
{
    public abstract class HitProof : IHitProof
    {
        public readonly long frame;
        
        public int hitCount;

        protected SightData sight { get; }

        public IModelEntity self { get; }

        protected HitProof(IFireFxControl ctrl, SightData sightData)
        {
            sight = sightData;
            self = ctrl.host;
            frame = self.time.frame;
        }

        protected HitProof(IModelEntity host):this(host, default)
        {
        }

        protected HitProof(IModelEntity host, SightData sightData)
        {
            frame = host.time.frame;
            sight = sightData;
            self = host;
        }

        public virtual void OnHit(HitPhase phase, ref HitContext ctx)
        {
        }

        /// <summary>
        /// Temporary proofs are exited by HitProofCollection.ClearTemp.
        /// </summary>
        public virtual bool temp => true;

        protected bool in_sight(IModelEntity attacker)
        {
            // A null attacker is never in sight.
            if (attacker != null)
                return sight.InSight(self, attacker);
            return false;
        }

        protected virtual void on_exit()
        {
        }

        #region IHitProof

        public void Exit()
        {
            on_exit();
            self.hitProofCollection.Remove(this);
        }

        #endregion
    }
}
