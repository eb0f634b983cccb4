/*
 * Condition node that searches once at start for targets around the host and succeeds if any new
 * targets are found. When rangeSource includes the Buff flag, the sight is first scaled by the
 * controller's fireRangeMul. The search then collects entities, applies the hit-proof and dodge
 * checks, adds them to the targets and calls DestroyBullet with the same sight.
 */
using game.ai.entity;
using game.mono.range;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;

namespace game.ai.firefx
{
    public sealed class FireFxCon_SearchTarget : FirefxAction
    {
        public BuffPropertySource     rangeSource;
        public SightData              sightData;
        public Relation mode;
        public bool            isExecute;

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            // The scaled result is assigned to the local findSight, not back to sightData.
            var findSight = sightData;
            if ((rangeSource & BuffPropertySource.Buff) != 0)
            {
                findSight *= input.ctrl.fireRangeMul;
            }
            search(input, in findSight, mode, isExecute);
            var ctx = GetContext<DefaultContext>(input);
            // input.newTargets is checked after the search, and an empty collection makes every
            // later update return Failure.
            ctx.status = input.newTargets.Count > 0 ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        private static void search(FireFxInput input, in SightData sight, Relation r, bool isExecute)
        {
            using var recycle = new RecycleListVO<IModelEntity>();
            var host = input.host;
            var list = recycle.list;
            var agent = SightAgent.Agent(host);
            input.SearchTarget(agent, sight, r, isExecute, list);
            var area = new HitSearchArea
            {
                position = host.position,
                orient   = host.orientation,
                sight    = sight
            };
            input.CheckHitProof(list, r, area);
            input.CheckDodge(list,  r);
            input.AddToTargets(list);
            input.DestroyBullet(sight);
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }
    }
}
