/*
 * Base for shield auxiliaries: SetEntity casts the attached entity to ILightShield once, and
 * Enter, Exit and Tick pass straight to the hooks subclasses override. SetEntity must therefore
 * run before the others.
 */
using game.mono.data;
using pure.stateMachine;
using pure.ticker;

namespace game.ai.entity
{
    public abstract class AuxShieldBase: IAuxInternalTick
    {
        protected ILightShield shield { get; private set; }

        public void SetEntity(IEntity entity)
        {
            // The explicit cast throws if the entity is not an ILightShield.
            shield = (ILightShield)entity;
        }

        protected virtual void on_enter()
        {
        }

        protected virtual void on_exit()
        {
        }

        public void Enter()
        {
            on_enter();
        }

        public void Exit()
        {
            on_exit();
        }

        protected abstract void on_tick(double now);

        public void Tick(double now)
        {
            on_tick(now);
        }
    }
}
