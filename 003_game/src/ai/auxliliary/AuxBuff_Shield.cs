/*
 * A timed buff wraps a light shield built from a Lua setting and ticks it on the entity's ticker.
 * OnUpdate polls the shield each update. When the shield is Dead, the buff detaches itself. If the
 * shield reports who broke it, mark_all may end the whole buff. Exiting early marks the shield
 * Dead instead.
 */
using game.mono.data;
using pure.stateMachine;
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine.vo;
using game.lua;
using XLua;

namespace game.ai.auxliliary {
    public class AuxBuff_Shield : TimeoutAuxiliary, IAuxBuff {
        public long buffId { get; }

        public AuxBuff_Shield(long buffId, double due, LuaTable setting) : base(due) {
            this.buffId = buffId;
            _shield = new LightShield(setting);
            _shield.Attach<AuxShield_Renderer>(new AuxShield_Renderer(setting));
        }

        protected override void OnEnter() {
            _shield.host = entity;
            _shield.ticker = entity.ticker;
            // The renderer is attached in the constructor, but hit-proofing is attached only once
            // the shield has a host and ticker, just before Initialize and registration.
            _shield.Attach<AuxShield_HitProof>(new AuxShield_HitProof());
            _shield.Initialize();
            _shield.ticker.Add(_shield);
        }

        /// <summary>
        /// Called after this instance has detached itself. A zero count means no attached shield
        /// buff shares this buffId, so the all-broken phase fires once and the buff is removed by
        /// id.
        /// </summary>
        void mark_all(IEntity broker, IAttackSource src) {
            if (broker == null)
                return;

            int count = 0;
            foreach (AuxBuff_Shield buff in entity.GetAttachs<AuxBuff_Shield>()) {
                if (buff.buffId == buffId) {
                    ++count;
                }
            }

            if (count == 0) {
                BridgeSkillUtils.CallBuff(entity.id, broker.id, BuffPhase.OnAllLightShieldBroken, src);
                BridgeSkillUtils.RemoveBuff(entity.id, buffId);
            }
        }

        protected override void OnUpdate(double now) {
            if (_shield.mode == ActionMode.Dead) {
                entity.Detach<AuxBuff_Shield>(this);
                if (_shield != null && _shield.GetBroken(out IModelEntity broker, out IAttackSource src))
                    mark_all(broker, src);
                // Clearing the reference stops OnExit from setting Dead again on a shield that has
                // already died.
                _shield = null;
            }
        }

        protected override void OnExit() {
            base.OnExit();
            if (_shield != null)
                _shield.mode = ActionMode.Dead;
        }

        private ILightShield _shield;
    }
}
