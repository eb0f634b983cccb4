/*
 * Fire-effect runner for UI previews. The environment comes from SetSpace or Set, both returning
 * the runner for chaining. Bullets are driven by the ticker given to the constructor and start
 * playing at once. Disposal also disposes host.
 */
using game.ai.entity;
using game.ai.firefx;
using pure.ticker;
using UnityEngine;

namespace game.ui
{
    class UIFireRunner : FxFireRunner
    {
        private IEntityTicker _ticker;

        public UIFireRunner(IModelEntity en, FireFxRoot comp, IEntityTicker ps) : base(en, comp) { _ticker = ps; }

        /// <summary>
        /// Layer comes from the world object's own layer; the effect cannot fight and shows in demo
        /// mode.
        /// </summary>
        public UIFireRunner SetSpace(Transform world)
        {
            enirorment = new FireFxEnirorment
            {
                layer = world.gameObject.layer,
                space = world,
                fightable = false,
                forceLayer = true,
                display = FireDisplay.Demo
            };
            return this;
        }

        public UIFireRunner Set(FireFxEnirorment e)
        {
            enirorment = e;
            return this;
        }

        /// <summary>
        /// Bullets tick on _ticker, for example UISkillPlayer_Dll's heap, rather than on a global
        /// ticker.
        /// </summary>
        public override IBullet CreateBullet(BulletEmitBase emit) =>
            new Bullet(root, emit) {ticker = _ticker, playing = true};

        private void DisposeSelf(bool disposing) { if (host != null && disposing) host.Dispose(); }

        protected override void DoDispose(bool disposing)
        {
            // The isDisposed check keeps host from being disposed twice; host is disposed only
            // when disposing is true.
            if (isDisposed) return;
            DisposeSelf(disposing);
            base.DoDispose(disposing);
        }
    }
}
