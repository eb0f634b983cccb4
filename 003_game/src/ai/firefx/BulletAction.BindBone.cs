/*
 * Keeps a bullet attached to a bone of the host, the current target or the preset target for a set
 * time, and makes it follow that bone's position and rotation. OnStart hands setup to the
 * per-input Context, which picks the entity, hashes the bone name and starts the timer. Each
 * update then advances the timer through input.TimeUp. Until time is up it moves the bullet to the
 * bone slot plus offset and applies the combined rotation according to the bullet's orient mode.
 * The node returns Running while the context stays RUNING and Success after that.
 */
using System;
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.firefx
{
    public sealed class BulletAct_BindBone : BulletAction
    {
        /// <summary>
        /// Length of the binding, measured with the clock that durationScaleType picks; once
        /// input.TimeUp reports it has passed, the node completes.
        /// </summary>
        public float               duration;
        public TimeScaleType       durationScaleType;
        public BoneTarget          boneTarget;
        public string              boneName;
        /// <summary>
        /// Added to the slot position in world axes, so it does not turn with the bone.
        /// </summary>
        public Vector3             offset;
        public Vector3             rotate;
        public Vector3             scale;

        protected override void OnStart(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.Start(input, this);
        }

        protected override BehaviorStatus OnUpdate(BulletInput input, BulletOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                // TimeUp reads and updates the context's prevTime and passTime by ref, so elapsed
                // time carries over from one update to the next.
                if (input.TimeUp(durationScaleType, duration, ref ctx.prevTime, ref ctx.passTime))
                {
                    ctx.status = CompStatus.COMPLETE;
                }
                else if (ctx.target != null)
                {
                    //update transform
                    var slot = ctx.target.boneCollection.GetSlot(ctx.bone);
                    var bullet = input.bullet;
                    bullet.MoveTo(slot.position + this.offset);
                    //the rotate shared with target so that it can be the forward directly.
                    var otRotate = slot.rotate * Quaternion.Euler(this.rotate);

                    if (bullet.orientMode == OrientMode.Orient2D)
                    {
                        // In 2D mode only the yaw of the combined rotation is kept, as the
                        // orientation angle.
                        bullet.orientation = otRotate.eulerAngles.y;
                    }
                    else if (bullet.orientMode == OrientMode.Orient3D)
                    {
                        bullet.rotate = otRotate;
                    }
                }
            }
            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private class Context : BTContext
        {
            internal double          prevTime;
            internal double          passTime;
            internal IModelEntity    target;
            internal int             bone;

            internal void Start(BulletInput input, BulletAct_BindBone def)
            {
                switch (def.boneTarget)
                {
                    case BoneTarget.Host:
                        target = input.host;
                        break;
                    case BoneTarget.Target:
                        target = input.currentTarget;
                        break;
                    case BoneTarget.MainTarget:
                        target = input.presetTarget;
                        break;
                    default:
                        // A BoneTarget value outside the three handled cases throws here, when the
                        // node starts.
                        throw new ArgumentOutOfRangeException();
                }
                // A null or empty bone name maps to 0, otherwise to RoleBone.Hash; each update
                // passes this int to GetSlot.
                bone     = String.IsNullOrEmpty(def.boneName) ? 0 : RoleBone.Hash(def.boneName);
                prevTime = input.now;
                passTime = 0;
                status   = CompStatus.RUNING;
            }

            /// <summary>
            /// Only the timer fields are reset here; Start always overwrites target and bone before
            /// they are used again.
            /// </summary>
            protected override void Clean()
            {
                base.Clean();
                prevTime = 0;
                passTime = 0;
            }
        }
    }
}
