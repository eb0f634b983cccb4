/*
 * Lets a light shield absorb one hit aimed at its host. On enter it joins the host's hit-proof
 * collection. In the search phase of a hit whose search area meets the shield shape, it counts the
 * hit, records the attacker, removes the host from the hit context and ends itself. Ending sets
 * the shield to Dead and detaches this auxiliary, which also happens once the host is dead,
 * disposed or gone.
 */
using game.mono.data;
using pure.utils.input;
using pure.utils.mathTools;
using ShapeSegment = pure.utils.mathTools.ShapeSegment;

namespace game.ai.entity
{
    public class AuxShield_HitProof : AuxShieldBase, IHitProof
    {
        public  IModelEntity self { get; private set; }
        private bool         _exit;

        private void mark_end()
        {
            shield.mode = ActionMode.Dead;
            shield.Detach<AuxShield_HitProof>(this);
        }

        protected override void on_tick(double now)
        {
            var host = shield.host;

            if (host == null || host.mode == ActionMode.Dead || host.isDisposed)
            {
                mark_end();
            }
        }

        protected override void on_enter()
        {
            // The host is kept in self so on_exit unregisters from the same collection it joined,
            // without reading shield.host again.
            self = shield.host;
            shield.host.hitProofCollection.Add(this);
        }

        protected override void on_exit()
        {
            // A second Exit is a no-op, so Remove runs only once.
            if (_exit)
            {
                return;
            }

            _exit = true;
            self.hitProofCollection.Remove(this);
        }

        void IHitProof.OnHit(HitPhase phase, ref HitContext ctx)
        {
            if (phase != HitPhase.OnSearch)
            {
                return;
            }

            // A shield that was already hit is spent, so it ends without testing its shape.
            if (shield.hit >= 1)
            {
                mark_end();
                return;
            }

            var segment = shield.GetShape();
            if (!ctx.searchArea.Hit(segment))
            {
                return;
            }

            shield.hit++;
            shield.SetBroken(ctx.attacker, ctx.input.fxSource);
            // Taking the host out of the hit context is what keeps this hit off the host.
            ctx.Remove(self);
            mark_end();
        }

        public bool temp => false;
    }
}
