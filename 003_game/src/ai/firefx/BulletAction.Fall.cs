/*
 * Moves a bullet in a straight line from its current position toward its destinty point at a fixed
 * speed. The node completes once the distance travelled exceeds the starting distance. OnStart
 * stores the origin, the unit direction and that distance in the context, sets the bullet's orient
 * mode and faces it along the direction. Each update converts scaled elapsed time into distance
 * and places the bullet at the origin plus the direction times that distance.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.firefx
{
    public sealed class BulletAct_Fall : BulletAction
    {
        public float           speed;
        public TimeScaleType    speedScaleType;
        public OrientMode        orientMode;

        protected override void OnStart(BulletInput input, BulletOutput output)
        {
            var ctx    = GetContext<Context>(input);
            var bullet = input.bullet;
            bullet.orientMode = this.orientMode;
            var org    = bullet.position;
            var des    = bullet.destinty;
            ctx.position  = org;
            ctx.dir       = des - org;
            // The length is read before normalizing; e.g. origin (0,0,0) and destinty (0,0,10)
            // give threshhold 10 and dir (0,0,1).
            ctx.threshhold = ctx.dir.magnitude;
            ctx.dir       = ctx.dir.normalized;
            bullet.MoveTo(ctx.position);
            UpdateRotate(ctx.dir, bullet);
            ctx.status     = CompStatus.RUNING;
            ctx.prevTime   = input.now;
            ctx.passTime   = 0;
        }

        protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                // CalcTime advances prevTime and passTime on the bullet's own time scale, the one
                // speedScaleType picks.
                input.bullet.timeScale.CalcTime(input.now, speedScaleType, ref ctx.prevTime, ref ctx.passTime);
                // Distance is elapsed time times speed; at speed 5 after 2.5 s the bullet is
                // placed 12.5 units along dir, past a threshhold of 10, and the node completes on
                // that same update, so the final position can lie beyond destinty.
                var passTimeLen = (float)ctx.passTime * speed;
                var curPos      = passTimeLen * ctx.dir + ctx.position;
                input.bullet.MoveTo(curPos);
                if (ctx.threshhold < passTimeLen) //passed the source object, stop
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private class Context : BTContext
        {
            internal Vector3    position;
            internal Vector3    dir;
            internal float      threshhold;
            internal double     prevTime;
            internal double     passTime;

            protected override void Clean()
            {
                base.Clean();
                position = Vector3.zero;
                dir      = Vector3.zero;
                threshhold = 0;
                prevTime = 0;
                passTime = 0;
            }
        }
    }
}
