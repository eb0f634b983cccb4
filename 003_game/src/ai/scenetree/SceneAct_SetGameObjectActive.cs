/*
 * Sets a scene GameObject, found by instance id, active or inactive. When activating, it restarts
 * the first FxBulletPrefab_Dll found on the object or its children, and it finishes in one update.
 */
using pure.behavior;
using pure.database.tree;
using pure.scene.asset;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SetGameObjectActive : SceneActBase
    {
        public int target;
        public bool active;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            // Success is set before the lookup, so a missing object still lets the action
            // complete.
            ctx.status = CompStatus.COMPLETE;
            var obj = target.InstanceIdToObject<GameObject>();
            if (obj) {
                GameObjectUtils.SetActive(obj, active);
                if (active) {
                    // GetComponentInChildren also checks the object itself, and by Unity's default
                    // it searches only active children.
                    var fxTime = obj.GetComponentInChildren<FxBulletPrefab_Dll>();
                    if (fxTime) {
                        fxTime.Play();
                    }
                }
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
