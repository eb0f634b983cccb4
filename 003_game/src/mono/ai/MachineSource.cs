/*
 * Base for components that provide a state-machine controller; with parseOnAwake set, the
 * controller is built at scene start.
 */
using game.mono.mono;
using pure.stateMachine.machine;

namespace game.mono.ai
{
    public abstract class MachineSource : AwakableMono
    {
        public bool parseOnAwake;

        public abstract CpxController GetControl();

        public override void OnSceneStart()
        {
            if (!parseOnAwake)
                return;
            GetControl();
        }
    }
}
