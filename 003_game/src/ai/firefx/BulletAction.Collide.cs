/*
 * Turns a moving bullet into a swept hit test. Each update checks the segment between the bullet's
 * previous and current position for entities, adds the valid ones to the input's targets and
 * counts them. The node completes when the count reaches maxCount or the bullet stops. OnStart
 * sets the bullet's radius and records its starting position in the context. hit_test calls fetch
 * to gather and filter candidates, runs DestroyBullet around the current position, and moves the
 * stored start point forward, so the next segment begins where this one ended.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.mono.range;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.firefx
{
    public sealed class BulletAct_Collide : BulletAction
    {
        /// <summary>
        /// Serves as the bullet's radius, the sweep radius for the segment search and the radius of
        /// the round area passed to DestroyBullet.
        /// </summary>
        public float                     radius;
        public Relation mode;
        /// <summary>
        /// Total number of targets added across all updates at which the node completes; with 0 or
        /// less it completes after the first update that runs a hit test.
        /// </summary>
        public int                       maxCount;
        
        protected override void OnStart(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.RUNING;
            var bullet     = input.bullet;
            bullet.radius = radius;
            ctx.position = bullet.position;
            ctx.total    = 0;
        }

        protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            var bullet = input.bullet;
            // A stopped bullet ends the node before this frame's test.
            if (bullet.stopped)
            {
                ctx.status = CompStatus.COMPLETE;
            }
            if (ctx.status == CompStatus.RUNING)
            {
                var cur = bullet.position;
                // ctx.position is passed by ref and set to cur inside hit_test, so each update
                // tests only the new stretch of path; e.g. positions 0, 2 and 5 along one axis
                // give the segments 0–2 and then 2–5.
                var count = hit_test(input, ref ctx.position, cur);
                ctx.total += count;
                if (ctx.total >= maxCount)
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private void fetch(FireFxInput input, Vector3 src, Vector3 to, List<IModelEntity> list)
        {
            SightData.GetEnityOnSegment(src, to, radius, list, SightWork.Hit);
            //add potential
            if (input.potentialTargets != null)
            {
                foreach (var vo in input.potentialTargets)
                {
                    if (SightData.OnSegment(src, to, radius, vo, SightWork.Hit))
                    {
                        list.Add(vo);
                    }
                }
            }
            //filtering
            var host = input.host;
            var count = list.Count;
            // Walks backward so that RemoveAt does not shift entries that are still to be checked.
            while (--count >= 0)
            {
                if (!FireFxInput.IsValid(list[count], host, mode, false))
                {
                    list.RemoveAt(count);
                }
            }
            var area = new HitSearchArea { position = src };
            // A zero-length segment, where the bullet has not moved, is tested as a round area of
            // the sweep radius instead of a line.
            if (to == src)
            {
                area.sight = new SightData(SightShape.Round, radius, 60f, 1);
            }
            else
            {
                var rot      = Quaternion.LookRotation(to - src, Vector3.up);
                var orient    = rot.eulerAngles.y;
                // The line area has twice the radius as its thickness and the segment length as
                // its reach, and it is oriented by the segment's yaw.
                area.sight = new SightData { type = SightShape.Line, thickness = radius * 2f, radius = (to - src).magnitude };
                area.orient   = orient;
            }
            input.CheckHitProof(list, mode, area);
            input.CheckDodge(list, mode);
        }

        private int hit_test(FireFxInput input, ref Vector3 src, Vector3 to)
        {
            // The using declaration releases the pooled list when the method returns.
            using var recycle = new RecycleListVO<IModelEntity>();
            var list = recycle.list;
            fetch(input, src, to, list);
            // The count returned by AddToTargets is the value that feeds ctx.total.
            var count = input.AddToTargets(list);
            var agent = new SightAgent { pos = to };
            var data = new SightData(SightShape.Round, radius, 60f, 1);
            FireFxInput.DestroyBullet(input.host, agent, data);//collide with anything
            src = to;
            return count;

        }

        private class Context : BTContext
        {
            internal Vector3 position;
            internal int     total;
        }
    }
}
