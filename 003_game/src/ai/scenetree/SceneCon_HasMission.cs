/*
 * Tests through the Lua mission bridge whether a mission with a given id and status exists, and
 * compares that answer with compare. The Context stores the answer in hasMission. While
 * untilSuccess keeps the step Running, the Context listens for mission changes, so events refresh
 * the stored answer and OnUpdate only evaluates it again. Clean resets the fields and removes the
 * listener.
 */
using game.lua;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public class SceneCon_HasMission : SceneActBase
    {
        private class Context : BTContext
        {
            internal bool hasMission;
            internal int missionId;
            internal int missionStatus;

            /// <summary>
            /// This is the listener callback. It refreshes the stored answer each time the bridge
            /// reports a mission change.
            /// </summary>
            internal void OnMissionChange()
            {
                hasMission = BridgeLuaMissionManager.HasMission(missionId, missionStatus);
            }

            protected override void Clean()
            {
                base.Clean();
                hasMission = false;
                missionId = -1;
                missionStatus = 0;
                BridgeLuaMissionManager.RemoveListener(OnMissionChange);
            }
        }

        public int missionId;
        public bool compare;
        public MissionStatus missionStatus;
        public bool untilSuccess;
        public bool debug;
        public bool useDebug;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.missionId = missionId;
            ctx.missionStatus = (int) missionStatus;

            ctx.OnMissionChange();
            UpdateContext(ctx, input.mode);

            // The listener is added only while waiting, so a step decided at start never holds
            // one.
            if (ctx.status == CompStatus.RUNING)
            {
                BridgeLuaMissionManager.AddListener(ctx.OnMissionChange);
            }
        }


        private void UpdateContext(Context ctx, ProcessMode mode)
        {
            if (HasMission(ctx) == compare)
            {
                ctx.status = CompStatus.COMPLETE;
            }
            else
            {
                // Waiting is allowed only in Run mode. In check mode a mismatch fails at once,
                // even with untilSuccess.
                if (untilSuccess && mode == ProcessMode.Normal)
                {
                    ctx.status = CompStatus.RUNING;
                }
                else
                {
                    ctx.status = CompStatus.FAILURE;
                }
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                UpdateContext(ctx, input.mode);
            }

            // Maps the three context states directly to the behavior result.
            return ctx.status != CompStatus.RUNING
                ? (ctx.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success)
                : BehaviorStatus.Running;
        }

        private bool HasMission(Context ctx)
        {
            return ctx.hasMission;
        }
    }
}
