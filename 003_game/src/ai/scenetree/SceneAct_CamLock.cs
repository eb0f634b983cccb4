/*
 * Makes the camera follow the scene host, or stops it following, depending on lockCam, then
 * succeeds at once. A missing controller is skipped without error.
 */
using game.manager;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneAct_CamLock : SceneActBase
    {
        public bool lockCam;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            if (SceneCenter.camCtrl != null)
            {
                if (lockCam)
                {
                    SceneCenter.camCtrl.AssignFollower(input.host);
                }
                else
                {
                    // Unlocking passes the same host object that locking registered.
                    SceneCenter.camCtrl.RemoveFollower(input.host);
                }
            }

            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
