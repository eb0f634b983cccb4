/*
 * Attaches a speed multiplier with the given coefficient to the host and keeps running. The buff
 * lasts until the Context is cleaned, which detaches it.
 */
using game.ai.auxliliary;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneBuff_Speed : SceneActBase
    {
        public float ceoff;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.host = input.host;
            ctx.multiplier = new SpeedMuliplier {ceoff = ceoff};
            input.host.Attach(ctx.multiplier);
            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            // Never finishes by itself, so the buff stays on for as long as the node keeps
            // running.
            return BehaviorStatus.Running;
        }

        private class Context : BTContext
        {
            internal SpeedMuliplier multiplier;
            internal game.ai.entity.IModelEntity host;

            protected override void Clean()
            {
                base.Clean();
                // The fields are cleared before Detach, so a repeated Clean cannot detach the same
                // multiplier twice.
                var h = host;
                var m = multiplier;
                host = null;
                multiplier = null;
                if (h != null && m != null) {
                    h.Detach(m);
                }
            }
        }
    }
}
