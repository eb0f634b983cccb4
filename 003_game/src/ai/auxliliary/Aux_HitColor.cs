/*
 * Flashes a hit tint on the entity: the HitCeoff shader value falls linearly from about 1 to 0
 * over 0.2 seconds after Enter, and then the helper detaches itself. Instances come from a static
 * pool. Exit resets the value to 0 and returns the instance to the pool, so an instance must not
 * be used after Exit.
 */
using game.ai.entity;
using pure.stateMachine;
using pure.ticker;
using pure.utils.material;
using pure.utils.memory;

namespace game.ai.auxliliary {

    public class Aux_HitColor : IAuxInternalTick {
        private static ObjectPool<Aux_HitColor> pool = new ObjectPool<Aux_HitColor>();

        public static Aux_HitColor Get () {
            return pool.Get();
        }

        private const float INETERVAL = 0.2f;
        private IModelEntity _entity;
        private double _start;
        private double _end;

        void IAuxiliary.SetEntity (IEntity entity) {
            _entity = entity as IModelEntity;
        }

        void IAuxiliary.Enter () {
            _start = _entity.time.time;
            _end = _start + INETERVAL;
        }

        void ITicker.Tick (double now) {
            if (now > _end) {
                _entity.Detach<Aux_HitColor>(this);
            } else {
                // Example: 0.05 seconds after start gives (0.2 - 0.05) / 0.2 = 0.75.
                float pcg = (float) ((_end - now) / (_end - _start));
                new SetShaderPropertyFloatJob().Call(_entity, ShaderProperty.HitCeoff, pcg);
            }
        }

        void IAuxiliary.Exit () {
            new SetShaderPropertyFloatJob().Call(_entity, ShaderProperty.HitCeoff, 0);
            _entity = null;
            pool.Release(this);
        }
    }
}
