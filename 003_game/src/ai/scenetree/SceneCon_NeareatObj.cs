/*
 * Finds which GameObject in a list of instance ids is closest to an entity, and succeeds when that
 * object's position in the list equals index. The entity is the scene host or, with forHost,
 * SceneCenter's follow target. If that entity is not available yet, the step stays Running and
 * OnUpdate tries again until it is, then decides once.
 */
using game.ai.entity;
using game.manager;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneCon_NeareatObj : SceneActBase
    {
        public bool forHost;
        public int[] list;
        public int index;

        private IModelEntity get_entity(SceneInput input)
        {
            // The as-cast gives null for a follow target that is not an IModelEntity, and do_check
            // treats null as not ready yet.
            return !forHost ? input.host : SceneCenter.followTarget as IModelEntity;
        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            do_check(input, ctx);
        }

        private void do_check(SceneInput input, IBTContext ctx)
        {
            var en = get_entity(input);
            if (en == null)
            {
                ctx.status = CompStatus.RUNING;
                return;
            }

            var minIndex = -1;
            var minDistance = float.MaxValue;
            var pos = en.position;
            for (var i = 0; i < list.Length; i++)
            {
                var obj = GameObjectUtils.InstanceIdToObject<GameObject>(list[i]);
                if (!obj)
                {
                    GlobalLogger.Error(string.Format("{0} id={1}is not gameobject", i, list[i]));
                    continue;
                }

                // Squared distances are in the same order as distances, so the square root is not
                // needed.
                var magnitude = (obj.transform.position - pos).sqrMagnitude;
                // Strict less-than keeps the earlier entry on a tie: two objects both 4 away leave
                // minIndex on the first one.
                if (magnitude < minDistance)
                {
                    minIndex = i;
                    minDistance = magnitude;
                }
            }

            ctx.status = minIndex == index ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                do_check(input, ctx);
            }

            return ctx.status != CompStatus.COMPLETE
                ? (ctx.status != CompStatus.RUNING ? BehaviorStatus.Failure : BehaviorStatus.Running)
                : BehaviorStatus.Success;
        }
    }
}
