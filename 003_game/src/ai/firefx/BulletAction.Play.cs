/*
 * Starts playback of a bullet. At start it picks an initial facing from the launcher's rotation or
 * from the line between the bullet and its destinty, sets the orient mode and the time scale type,
 * and marks the bullet as playing. With a zero duration the node completes at once; otherwise each
 * update waits on input.TimeUp for the duration. When disposeWithRunner is set, it marks the
 * bullet for disposal as soon as the controller is disposed and the bullet has not been unlocked.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.firefx
{
    public sealed class BulletAct_Play : BulletAction
    {
        public float         duration;
        public TimeScaleType timeScaleType;
        public OrientMode    orientMode;
        public BulletDirMode dirMode;
        public bool          disposeWithRunner;
     
        protected override void OnStart(BulletInput input, BulletOutput output)
        {
            var ctx       = GetContext<Context>(input);
            var bullet    = input.bullet;
            var ctrl      = input.launcher;
            var org       = bullet.position;
            var des       = bullet.destinty;//主要借用 destinty作为首次追踪方向，在renderer中认为是 dir
            bullet.orientMode = this.orientMode;
            var forward = Vector3.forward;
            switch (dirMode)
            {
                case BulletDirMode.LauncherDir:
                    forward = ctrl.rotate * forward;
                    break;
                case BulletDirMode.HostToTarget:
                    // E.g. a bullet at (0,0,0) with destinty (3,0,4) gets forward (3,0,4);
                    // TargetToHost flips this to (-3,0,-4).
                    forward = des - org;
                    break;
                case BulletDirMode.TargetToHost:
                    forward = org - des;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            UpdateRotate(forward, bullet);
            input.timeScaleType = timeScaleType;
            bullet.playing = true;
            // Only a duration of exactly 0 skips the timer; any other value, however small, runs
            // through TimeUp.
            if (duration.Equals(0))
            {
                ctx.status = CompStatus.COMPLETE;
            }
            else
            {
                ctx.prevTime = input.now;
                ctx.passTime = 0;
                ctx.status   = CompStatus.RUNING;
            }
        }

        protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                if (disposeWithRunner && input.ctrl.isDisposed && !input.ctrl.bulletUnlocked)
                {
                    // This branch leaves the status unchanged, so the node keeps returning Running
                    // while the bullet is marked.
                    input.bullet.MarkWillDispose();
                }
                else if (input.TimeUp(timeScaleType, duration, ref ctx.prevTime, ref ctx.passTime))
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private class Context : BTContext
        {
            internal double passTime;
            internal double prevTime;

            protected override void Clean()
            {
                base.Clean();
                passTime = 0;
                prevTime = 0;
            }
        }
    }
}
