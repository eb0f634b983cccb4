/*
 * Plays or stops an AudioSource found by instance id and completes at once, without waiting for
 * the clip to end.
 */
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_Sound : SceneActBase
    {
        public bool play;
        public int sound;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            var source = sound.InstanceIdToObject<AudioSource>();
            // An id that resolves to no source is skipped without error, and the action still
            // succeeds.
            if (source) {
                if (play) {
                    source.Play();
                } else {
                    source.Stop();
                }
            }
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
