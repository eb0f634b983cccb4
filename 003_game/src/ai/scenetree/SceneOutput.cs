/*
 * Output of scene behaviour trees that carries the effect target; Dispose only clears it.
 */
using pure.behavior;
using game.ai.entity;

namespace game.ai.scenetree
{
    public class SceneOutput : IBehaviorOutput
    {
        public IModelEntity fxTarget;

        public void Dispose()
        {
            fxTarget = null;
        }
    }
}
