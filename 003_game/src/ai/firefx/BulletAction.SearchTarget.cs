/*
 * Searches for targets around the bullet using its sight shape, either once at start or again
 * every interval while the node runs. Each check collects entities with input.SearchTarget,
 * filters them through the hit-proof and dodge checks, adds them to the targets and calls
 * DestroyBullet with the same sight. The node succeeds once input.newTargets is not empty. It
 * fails if a single check finds none, and otherwise keeps running.
 */
using game.ai.entity;
using game.mono.range;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;

namespace game.ai.firefx
{
    public sealed class BulletCon_SearchTarget : BulletAction
    {
        public SightData             sightData;
        public Relation mode;
        public bool                     isExecute;
        public bool                     once;
        public float                    interval;

        

        protected override void OnStart(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (once)
            {
                check(input, ctx);
            }
            else
            {
                // prevTime starts at 0, so the first update checks at once whenever input.now
                // already exceeds interval.
                ctx.prevTime = 0;
                ctx.status  = CompStatus.RUNING;  
            }
        }

        private void check(BulletInput input, IBTContext ctx)
        {
            using var recycle = new RecycleListVO<IModelEntity>();
            var list = recycle.list;
            var bullet = input.bullet; 
            var agent = SightAgent.Agent(bullet);
            input.SearchTarget(agent, sightData, mode, isExecute, list);
            var area = new HitSearchArea
            {
                position   = bullet.position,
                orient     = bullet.orientation,
                sight      = sightData
            };
            input.CheckHitProof(list, mode, area);
            input.CheckDodge(list, mode);
            input.AddToTargets(list);
            input.DestroyBullet(sightData);
            // With once set, an empty result fails the node; repeating searches stay RUNING until
            // something is found.
            ctx.status = input.newTargets.Count > 0 ? CompStatus.COMPLETE : (once ? CompStatus.FAILURE :  CompStatus.RUNING);
        }

        protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                // The comparison is strict: with interval 0.5 and a check at time 1.0, an update
                // at 1.5 does not check, because 0.5 is not greater than 0.5.
                if (input.now - ctx.prevTime > interval)
                {
                    ctx.prevTime = input.now;
                    check(input, ctx);
                }
            }

            return ctx.status == CompStatus.COMPLETE ?  BehaviorStatus.Success :
                ctx.status != CompStatus.RUNING ? BehaviorStatus.Failure : BehaviorStatus.Running;
        }
        private class Context : BTContext
        {
            internal double          prevTime;
        }
    }
}
