/*
 * Switches a weather manager, found by instance id, to a given update mode and index, then
 * succeeds within the same step.
 */
using game.mono.fx;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SetWeather : SceneActBase
    {
        public int weather;
        public WeatherManager_Dll.UpdateMode mode;
        public int index;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            var obj = weather.InstanceIdToObject<WeatherManager_Dll>();
            if (obj) {
                obj.updateMode = mode;
                obj.currentIndex = index;
            }
            // Success is set whether or not the manager was found, so an id that resolves to
            // nothing changes nothing and raises no error.
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Failure;
        }
    }

}
