/*
 * Keeps a companion near the entity it follows. Every tick it measures the distance to the follow
 * target. Past the assist data's outer range it teleports the companion next to the target and
 * resets the band parameter to 0. Otherwise it finds which follow-distance band the distance falls
 * in and publishes that band index to the state machine. A band change is published only after the
 * band's standTime has passed, except that band 0 is published at once. The action never finishes;
 * it always reports Running.
 */
using game.ai.client;
using game.ai.entity;
using game.ai.machine;
using game.mono.data;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_AssistCheckDistance : CpxAction
    {
        /// <summary>
        /// Per-tree state: the cached assist settings, the band last published (ceoff), the band
        /// waiting to be published (nextCeoff), and when it may be.
        /// </summary>
        class Context : RpxContext
        {
            internal double timeToMovenext;
            internal FollowDistance[] followDistance { get; private set; }
            internal AssistData assist { get; private set; }
            internal IModelEntity target;
            internal int nextCeoff;
            internal int ceoff;
            internal float maxDistance;

            protected override void Clean()
            {
                target = null;
                nextCeoff = -1;
                ceoff = -1;
                timeToMovenext = 0;
                followDistance = null;
                assist = null;
            }

            internal void SetFollowDistance(AssistData a)
            {
                if (a == null || a.determindDistance == null)
                    return;
                // The bands and maxDistance are re-read only when a different AssistData instance
                // appears; Clean clears assist so that a reused context reloads them.
                if (a == assist)
                    return;
                assist = a;
                followDistance = a.determindDistance;
                maxDistance = a.OutRange();
            }
        }
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity entity = input.GetEntity<IModelEntity>();
            // The follow target may be null at start; tick retries the lookup each frame.
            IModelEntity target = entity.targets.Get(TargetType.Follow);

            Context context = GetContext<Context>(input);
            context.SetFollowDistance(entity.data.assist);
            // The action cannot run without follow bands, so a missing AssistData or a missing
            // determindDistance fails at start.
            if (context.followDistance == null)
                throw new System.Exception(string.Format("{0} [{1}],Assist_Data is null",
                    entity,
                    entity.name));

            // -1 matches no band index, so the first tick always starts a band change.
            context.nextCeoff = -1;
            context.ceoff = -1;
            context.timeToMovenext = 0;
            context.target = target;
            context.status = CompStatus.RUNING;
        }
        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            tick(GetContext<Context>(input), input);
            // Never returns Success or Fail, so something outside this action has to stop it.
            return BehaviorStatus.Running;
        }

        static void tick(Context ctx, CpxInput input)
        {
            IModelEntity entity = input.GetEntity<IModelEntity>();
            // Retries the lookup only while no target is cached; once found, the target is kept
            // even if the follow target changes later.
            if (ctx.target == null) ctx.target = entity.targets.Get(TargetType.Follow);

            if (ctx.target == null)
            {
                pure.utils.debug.GlobalLogger.Error(string.Format("{0} target lost", entity.name));
                return;
            }

            AssistData assist = entity.data.assist;
            if (assist == null)
                return;

            ctx.SetFollowDistance(assist);

            UnityEngine.Vector3 followPos = ctx.target.position;
            // Uses the full 3D distance. Too far: the companion is placed at a position computed
            // from the target, and the server is told through SuddenMove when that attachment
            // exists.
            if ((followPos - entity.position).magnitude >= ctx.maxDistance)
            {
                followPos = assist.CalcPosition(entity, ctx.target);
                Aux_ServerInfoSender method = entity.GetAttach<Aux_ServerInfoSender>();
                if (method != null)
                    method.SuddenMove(followPos, ctx.target.orientation);

                // ctx.ceoff follows the parameter back to 0, so once the companion is back in range
                // any other band is published again.
                input.control.GetParam()
                  .SetInt(AIMachineParameter.ASSIST_CEOFF, 0);
                ctx.ceoff = 0;
                return;
            }


            double now = input.now;
            get_setting(entity, ctx, out int index, out FollowDistance setting);
            // A new band restarts the wait. For example, at now 10 with standTime 1.5 the band may
            // be published from 11.5, provided the distance stays in it; changing band again
            // before then restarts the timer.
            if (index != ctx.nextCeoff)
            {
                ctx.timeToMovenext = now + setting.standTime;
                ctx.nextCeoff = index;
            }
            if (ctx.ceoff != ctx.nextCeoff)
            {
                // Band 0 skips the wait, so closing in is reported at once while moving outwards
                // is delayed.
                if (now >= ctx.timeToMovenext || ctx.nextCeoff == 0)
                {
                    input.control.GetParam().SetInt(AIMachineParameter.ASSIST_CEOFF, index);
                    ctx.ceoff = ctx.nextCeoff;
                }
            }
        }

        /// <summary>
        /// The bands are assumed to be in ascending order of distance; the first band whose
        /// distance is at least the current distance is chosen.
        /// </summary>
        static void get_setting(IMovable self, Context ctx, out int index, out FollowDistance setting)
        {
            float distance = ctx.target.DistanceTo(self);
            index = 0;
            for (int i = 0; i < ctx.followDistance.Length; i++)
            {
                FollowDistance _setting = ctx.followDistance[i];
                // For bands of 2, 5 and 10, a distance of 4 gives index 1, and a distance of 12
                // matches no band and leaves index 2.
                index = i;
                if (_setting.distance >= distance)
                {
                    setting = _setting;
                    return;
                }
            }
            // Beyond the last band, the last band's settings are used, and index already equals
            // its position.
            setting = ctx.followDistance[ctx.followDistance.Length - 1];
        }
    }
}
