/*
 * Condition that reports a newly found jump path for the entity and stores it in the blackboard
 * under BB_JUMP_POINT. Search state lives in a jump_vo kept in the blackboard under this
 * condition's uuid, so it persists between checks.
 */
using game.ai.entity;
using game.manager;
using game.mono.mono;
using game.physic;
using pure.physic;
using pure.stateMachine.machine;
using UnityEngine;


namespace game.ai.machine.condition.core
{
    public class AICon_HasJumpPoint : CpxCondition
    {
        /// <summary>
        /// Cached search state: the last area, the last path found, and whether the last search
        /// produced a different path.
        /// </summary>
        private class jump_vo
        {
            internal bool             triggerChange;
            internal NavCppJumPath    pathfinder;
            internal JumpArea_Dll area;
        }
        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var model = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }
            var jump = check_jump_point(model, ctx.control.blackboard);
            // True only when the latest search has flagged a changed path and a path exists.
            var found = jump != null && jump.triggerChange && jump.pathfinder != null;
            if (found) ctx.control.blackboard.Set(AIMachineParameter.BB_JUMP_POINT, jump.pathfinder);
            return found;
        }

        private jump_vo check_jump_point(IModelEntity model, Blackboard bb)
        {
            var scene = model.navScene;
            if (scene == null)
            {
                return null;
            }
            // The first check creates and stores the state.
            var vo = bb.Get<jump_vo>(uuid);
            if (vo == null)
            {
                vo = new jump_vo();
                bb.Set(uuid, vo);
            }

            var position = model.position;
            var area = JumpArea_Dll.FindArea(position);
            // Staying in the same non-null area returns the state unchanged, so a triggerChange
            // raised on entering the area keeps the condition true on later checks.
            if (area == vo.area && vo.area)
            {
                return vo;
            }
            vo.triggerChange = false;

            if (area != null)
            {
                var path = area.FindPath( position);
                // Inside an area a path counts as new only when it differs from the cached one;
                // otherwise the cached path is kept.
                if (path != null && !path.IsSame(vo.pathfinder))
                {
                    vo.pathfinder = path;
                    vo.triggerChange = true;
                }

                vo.area = area;
                return vo;
            }
            
            // Outside any area the scene's search updates the cached path by reference, and any
            // success raises triggerChange.
            vo.area = null;
            if (scene.TryFindJumpPath(model.position, ref vo.pathfinder))
            {
                vo.triggerChange =  true;
            }
            return vo;
        }
    }
}
