/*
 * On a hit from an attacker in sight, starts a runner for its action node on the owner. Unlike
 * Protect and Rebound, it leaves the hit in place.
 */
using game.ai.firefx;
using game.mono.range;

namespace game.ai.entity
{
    public class HitProof_Tree: HitProof
    {
        private readonly FirefxAction _node;
        private readonly FireFxInput _input;
        private readonly FireFxOutput _output;
        public HitProof_Tree(IFireFxControl ctrl, SightData sight, FirefxAction fx, FireFxInput input, FireFxOutput output):base(ctrl,sight)
        {
            _node = fx;
            _input = input;
            _output = output;
        }

        public override void OnHit(HitPhase phase, ref HitContext ctx)
        {
            if (phase != HitPhase.OnBeforeHit)
                return;
            
            if (!in_sight(ctx.attacker))
                return;

            hitCount++;
            var runner = new OnHitRunner(_node)
                .SetInput(_input, _output)
                .SetAttacher(self, ctx);
            // A new runner is attached for every qualifying hit.
            self.Attach(runner);
        }
    }
}
