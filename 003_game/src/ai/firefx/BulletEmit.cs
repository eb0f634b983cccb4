/*
 * Behavior-tree actions for fired effects: an emitter that waits, spawns a batch of bullets toward
 * a clamped end point and then holds for a duration, and a fly action that moves one bullet in a
 * straight line at a set speed. Both keep per-run state in a BTContext taken from the input and
 * move through WAIT, RUNING and COMPLETE, reporting Running until COMPLETE and Success after it.
 * Time advances through the input's or the bullet's time scale with CalcTime, which updates
 * prevTime and passTime in place, so each phase resets both before it starts counting. The fly
 * action starts from a bullet's position and destinty, the same fields the emitter sets on each
 * bullet it creates.
 */
using game.mono.data;
using pure.behavior;
using UnityEngine;

namespace game.ai.firefx
{

    using pure.utils.fileTools;
    #region 子弹发射

    using pure.database.tree;
    using pure.utils.memory;
    using pure.utils.timeScale;
    using game.ai.entity;

    /// <summary>
    /// Each timing value pairs with the TimeScaleType used to advance it; numParticle is how many
    /// bullets one emit creates.
    /// </summary>
    public abstract class BulletEmitBase : FirefxAction
    {
        public float time;
        public TimeScaleType timeScaleType;
        public float duration;
        public TimeScaleType durationScaleType;
        public float delay;
        public TimeScaleType delayScaleType;
        public int numParticle;
    }


    public sealed class BulletEmitter_Normal : BulletEmitBase
    {
        public float interval;
        
        public bool useRandomDelay;
        
        public float maxDistance;
        public float minDistance;
        public BulletPositionMode startMode;
        public BulletPositionMode destinyMode;

        private class Context : BTContext
        {
            internal double prevTime;
            internal double passTime;
            internal Vector3 start;
            internal Vector3 end;

            protected override void Clean()
            {
                base.Clean();
                prevTime = 0;
                passTime = 0;
                start = Vector3.zero;
                end = Vector3.zero;
            }
        }

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var ctx = GetContext<Context>(input);
            // A start time of exactly zero emits at once, without entering WAIT.
            if (time.Equals(0))
            {
                do_emit(ctx, input, output);
                return;
            }
            ctx.prevTime = input.now;
            ctx.passTime = 0;
            ctx.status = CompStatus.WAIT;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.WAIT)
            {
                // While waiting, scaled time since the last call adds up in passTime until it
                // exceeds time.
                input.GetTimeScale().CalcTime(input.now, timeScaleType, ref ctx.prevTime, ref ctx.passTime);
                if (ctx.passTime > time)
                {
                    do_emit(ctx, input, output);
                }
            }

            // do_emit resets both counters, so this branch can run in the same call; it counts
            // duration under its own scale type, and passing duration ends the action.
            if (ctx.status == CompStatus.RUNING)
            {
                input.GetTimeScale().CalcTime(input.now, durationScaleType, ref ctx.prevTime, ref ctx.passTime);
                if (ctx.passTime > duration)
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            return ctx.status != CompStatus.COMPLETE ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        private static Vector3 get_position(FireFxInput input, BulletPositionMode mode)
        {
            // targetPos is the fallback for modes whose entity is missing.
            var pos = input.ctrl.targetPos;
            switch (mode)
            {
                case BulletPositionMode.Host:
                    game.physic.IMovable host = input.host;
                    // When the emitter runs on a bullet (BulletInput), Host means that bullet's
                    // position, not the firing entity's.
                    if (input is BulletInput bulletInput)
                    {
                        host = bulletInput.bullet;
                    }
                    return host.position;
                case BulletPositionMode.Target:
                    return pos;
                case BulletPositionMode.HitTarget:
                    return input.currentTarget != null ? input.currentTarget.position : pos;
                case BulletPositionMode.CurrentTarget:
                    // CurrentTarget reads the host's current target rather than the hit one; both
                    // fall back to targetPos when absent.
                    var curTar = input.host.targets.Get(entity.TargetType.Current);
                    return curTar != null ? curTar.position : pos;
                default:
                    // Any other mode value throws.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void do_emit(Context ctx, FireFxInput input, FireFxOutput output)
        {
            ctx.start = get_position(input, startMode);
            ctx.end = get_position(input, destinyMode);
            Vector3 direction = ctx.end - ctx.start;
            // The length is clamped to the range from minDistance to maxDistance along the
            // original direction: start (0,0,0), end (10,0,0), min 2 and max 6 give end (6,0,0),
            // and a 1-unit gap grows to 2; if start equals end, the direction has no length and
            // end stays at start.
            float distance = Mathf.Max(minDistance, Mathf.Min(maxDistance, direction.magnitude));
            direction = direction.normalized * distance;
            ctx.end = direction + ctx.start;
            ctx.prevTime = input.now;
            ctx.passTime = 0;
            emit_now(ctx, input, output);
            // With zero duration the action finishes on the emit step itself.
            ctx.status = duration.Equals(0)
                ? CompStatus.COMPLETE
                : CompStatus.RUNING;
        }


        private void emit_now(Context ctx, FireFxInput input, FireFxOutput output)
        {
            IFireFxControl ctrl = input.ctrl;
            IBulletLauncher host = input.host;
            if (input is BulletInput bulletInput)
            {
                host = bulletInput.bullet;
            }
            // root stays the firing entity even when bullets are launched from a bullet, and its
            // nextRandom scales the delay.
            entity.IModelEntity root = input.host;
            for (int i = 0; i < numParticle; i++)
            {
                var item = ctrl.CreateBullet(this);
                item.Init(this, host, input, output);
                item.MoveTo(ctx.start);
                item.destinty = ctx.end;
                float realDelay = useRandomDelay ? delay * root.nextRandom : delay;
                // Delays are staggered by interval: delay 0.5, interval 0.1 and three particles
                // give 0.5, 0.6 and 0.7.
                item.delay = realDelay + interval * i;
                item.index = i;
                item.cntSibling = numParticle;
                item.target = input.presetTarget;
                item.Start();
            }
        }
    }

    #endregion


    #region 子弹动作

    public sealed class BulletAct_Fly : BulletAction
    {
        public float speed;
        public TimeScaleType speedScaleType;
        public OrientMode orientMode;
        public BulletFlyDirection direction;
        public BulletFlyDirection orientDir;
        public float maxDistance;
        public bool useMaxDistance;
        public bool markAsFlyBullet;
        public bool useCollide;

        private class Context : BTContext
        {
            internal Vector3 start;
            internal Vector3 end;
            internal double passTime;
            internal double prevTime;
            internal float duration;

            protected override void Clean()
            {
                base.Clean();
                start = Vector3.zero;
                prevTime = 0;
                passTime = 0;
            }
        }


        protected override void OnStart(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            IBullet bullet = input.bullet;
            if (markAsFlyBullet)
            {
                bullet.isFlyBullet = true;
            }

            // physicStatus is read into a local, changed, then assigned back so the change reaches
            // the bullet.
            var status = bullet.physicStatus;
            status.useCollide = useCollide;
            bullet.physicStatus = status;
            Vector3 old_pos = bullet.position;
            Vector3 new_pos = bullet.destinty;
            bullet.orientMode = orientMode;
            Vector3 direction;
            // Forward flies from the current position toward destinty; any other direction starts
            // at destinty and flies toward the current position.
            if (this.direction == BulletFlyDirection.Forward)
            {
                ctx.start = old_pos;
                direction = new_pos - old_pos;
            }
            else
            {
                ctx.start = new_pos;
                direction = old_pos - new_pos;
            }

            // With useMaxDistance the path length is fixed at maxDistance along the chosen
            // direction, however far the destination is.
            float distance = useMaxDistance ? maxDistance : direction.magnitude;
            direction = direction.normalized;
            ctx.end = ctx.start + direction * distance;
            // Duration is distance over speed: 10 units at speed 5 take 2 scaled seconds.
            ctx.duration = distance / speed;
            UpdateRotate(direction, bullet);
            ctx.status = CompStatus.RUNING;
            ctx.prevTime = input.now;
            ctx.passTime = 0;
        }


        protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            IBullet bullet = input.bullet;
            // A bullet stopped elsewhere ends the action without being moved further.
            if (bullet.stopped)
            {
                ctx.status = CompStatus.COMPLETE;
            }

            if (ctx.status == CompStatus.RUNING)
            {
                bullet.timeScale.CalcTime(input.now, speedScaleType, ref ctx.prevTime, ref ctx.passTime);
                // p is the elapsed fraction of duration, clamped to 1 on the last step so the
                // bullet ends exactly at end.
                float p = (float)ctx.passTime / ctx.duration;
                if (p > 1)
                {
                    p = 1;
                    ctx.status = CompStatus.COMPLETE;
                }
                Vector3 curr_pos = Vector3.Lerp(ctx.start, ctx.end, p);
                if (markAsFlyBullet)
                {
                    // Fly bullets test the segment from the current to the next position against
                    // shields; a hit stops the bullet at its old position and ends the action at
                    // once.
                    ShieldHitTestJob job = new ShieldHitTestJob(bullet.host, bullet.position, curr_pos, bullet.radius);
                    if (job.HitTest())
                    {
                        bullet.stopped = true;
                        ctx.status = CompStatus.COMPLETE;
                        return BehaviorStatus.Success;
                    }
                }
                bullet.MoveTo(curr_pos);
            }

            return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }
    }

    #endregion


}
