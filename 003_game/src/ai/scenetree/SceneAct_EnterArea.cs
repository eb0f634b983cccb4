using game.lua;
using game.mono.mono;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using pure.utils.memory;
using game.ai.machine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_EnterArea : SceneActBase
    {
        public int region;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            var reg = GameObjectUtils.InstanceIdToObject<Region_Dll>(region);
            if (reg)
            {
                BridgeCallLua.EnterRegion(reg.id, reg.flyIcon);
                ctx.status = CompStatus.COMPLETE;

                var goregion = HostTaskManager.Peek<HostTask_GoRegion>();
                if(goregion!=null && goregion.regionId == reg.id)
                {
                    goregion.Accomplish();
                    HostTaskManager.Remove(goregion);
                }
                    
            }
            else
            {
                ctx.status = CompStatus.FAILURE;
#if UNITY_EDITOR
                GlobalLogger.Error($"没有找到区域:{region}");
#endif
            }
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Failure;
        }
    }

}
