/*
 * Condition that ignores the entity and checks whether the global scene special mode shares any
 * bit with mode, matched against compare.
 */
using game.scene;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.core
{
    public class AICon_InSceneSpecialMode : CpxCondition
    {
        public SceneSpecialMode mode;
        public bool             compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var ssm = SceneManager.specialMode;
            bool hasMode = (ssm & mode) != 0;
            return compare == hasMode;
        }

        
    }
}
