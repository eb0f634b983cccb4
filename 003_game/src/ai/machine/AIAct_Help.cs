/*
 * Holds interval and threshold settings for a help action that has no behaviour of its own.
 */
using pure.behavior;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_Help : CpxAction
    {
        public float interval;
        public float threshold;
    }
}
