/*
 * Attaches a BulletRenderer for the configured asset to the bullet at start and copies the mirror,
 * camera-facing and angle settings onto it, then completes at once. With a null or empty asset
 * nothing is attached, but the node still succeeds, because OnUpdate always returns Success.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;


namespace game.ai.firefx
{
    public class BulletAct_Create : BulletAction
    {
        public string              asset;
        public bool                mirror;
        public float               mirrorSector;
        public bool                faceCamera;
        public int                 supportAngle;
        public float               angleOffset;
        
        protected override void OnStart(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            if (!string.IsNullOrEmpty(asset))
            {
                var ren = input.bullet.Attach(new BulletRenderer(asset));
                ren.mirror = mirror;
                ren.mirrorSector = mirrorSector;
                ren.faceCamera   = faceCamera;
                ren.supportAngle = supportAngle;
                ren.angleOffset  = angleOffset;
            }
            // The status is set here, in OnStart, so the node is already finished when its first
            // update runs.
            ctx.status  = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
