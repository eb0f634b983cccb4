/*
 * Finds a named child through the host's bone collection and sets it active or inactive. On
 * activation it restarts an FxBulletPrefab_Dll on that object, and the action always succeeds in
 * one step.
 */
using pure.behavior;
using pure.database.tree;
using pure.scene.asset;
using pure.utils.memory;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SetChildActive : SceneActBase
    {
        public string childName;
        public bool active;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            var obj = input.host.boneCollection.Select(childName);
            if (obj) {
                GameObjectUtils.SetActive(obj.gameObject, active);
                if (active) {
                    // Only the object itself is checked, not its children, unlike the instance-id
                    // variant, which searches children too.
                    var fxTime = obj.GetComponent<FxBulletPrefab_Dll>();
                    if (fxTime) {
                        fxTime.Play();
                    }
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
