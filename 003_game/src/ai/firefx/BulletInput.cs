// ************************************************
// filename:    BulletInput.cs
// create_time: 2022-08-04 11:35:25
// describe:
//
// ************************************************

using game.ai.entity;
using pure.stateMachine;

namespace game.ai.firefx
{
    /// <summary>
    /// Routes time-scale calls to the bullet, so bullet must be set before any of them runs.
    /// </summary>
    public class BulletInput : FireFxInput
    {
        public BulletEmitBase emit;
        public IBullet bullet;
        public IBulletLauncher launcher;

        public override void AddTimeScale(pure.utils.timeScale.TimeScaleData val)
        {
            bullet.AddTimeScale(val);
        }

        public override void PopTimeScale()
        {
            bullet.PopTimeScale();
        }

        public override pure.utils.timeScale.TimeScale GetTimeScale()
        {
            return bullet.timeScale;
        }

        /// <summary>
        /// Copies the base fields, and the clone shares the same emit, bullet and launcher objects.
        /// </summary>
        public override FireFxInput Clone()
        {
            BulletInput ret = new BulletInput();
            CopyTo(ret);
            ret.emit = emit;
            ret.bullet = bullet;
            ret.launcher = launcher;
            return ret;
        }

        /// <summary>
        /// Counts each add per entity id: the first add stores 1, and the third add of the same
        /// entity stores 3.
        /// </summary>
        protected override void OnTargetAdd(IModelEntity m)
        {
            if (bullet.targetHit.TryGetValue(m.id, out int count))
            {
                bullet.targetHit[m.id] = ++count;
            }
            else
            {
                bullet.targetHit.Add(m.id, 1);
            }
        }
    }
}
