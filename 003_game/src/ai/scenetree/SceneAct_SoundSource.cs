/*
 * Starts a PlaySoundJob on the host for the given sound part and asset, does not wait on it, and
 * reports success at once.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SoundSource : SceneActBase
    {
        public string asset;
        public string soundPart;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            // The job instance is not kept in the context, so this action cannot stop it later.
            new PlaySoundJob().Call(input.host, soundPart, asset);
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
