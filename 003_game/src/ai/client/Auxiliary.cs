/*
 * A transform-mode choice and the interface through which server transform and dead-fall actions
 * reach an auxiliary.
 */
using pure.stateMachine;
using pure.ticker;

namespace game.ai.client
{
    public enum Action_TransformMode
    {
        None,
        ForceSmooth,
        ForceHard,
    }

    public interface IAuxServerReceiver : IAuxInternalTick, IAuxiliary, ITicker
    {
        void Recv(Action_Transform info);
        void Recv(Action_DeadFall info);
        bool forceMoving { get; }
    }
}
