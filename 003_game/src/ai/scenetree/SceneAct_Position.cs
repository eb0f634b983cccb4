/*
 * Places the host or the scene's follow target at a marker GameObject given by instance id, all
 * within OnStart; if the moved entity is the camera controller's current target, the camera is
 * moved to the same point. OnUpdate only reports the stored result: Success, or Failure when the
 * marker could not be resolved.
 */
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;
using UnityEngine;
using Debug = pure.utils.debug.GlobalLogger;

namespace game.ai.scenetree
{
    public sealed class SceneAct_Position : SceneActBase
    {
        public int             location;
        public bool            forHost;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            var loc     = location.InstanceIdToObject<GameObject>();
            if (!loc)
            {
                Debug.Error($"InstanceId {location} is not a gameObject");
                context.status = CompStatus.FAILURE;
                return;
            }
            var entity = forHost ? SceneCenter.followTarget : input.host;
            var pos    = loc.transform.position;
            entity.MoveTo(pos);
            
            if (entity == SceneCenter.camCtrl.currentTarget) 
            {
                SceneCenter.camCtrl.MoveTo(pos);
            }
            context.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return GetContext<DefaultContext>(input).status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Failure;
        }
    }
}
