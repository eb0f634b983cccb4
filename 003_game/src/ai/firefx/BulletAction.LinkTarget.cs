/*
 * Holds a bullet at a bone of the host for a set time while its rendered link effect is stretched
 * to a bone of the current target. OnStart has the context hash both bone names, start the timer,
 * remember the current target and register itself as a render modifier on the bullet. Each update
 * moves the bullet to the host's boneA slot until input.TimeUp reports that the duration has
 * passed. The renderer calls Modify, which sets the end position of a Lighten_Dll component under
 * the rendered object to the target's boneB slot. Clean removes the modifier from the bullet
 * again.
 */
using game.ai.entity;
using game.mono.fx;
using pure.behavior;
using pure.database.tree;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.firefx
{
    public sealed class BulletAct_LinkTarget : BulletAction
    {
        public float               duration;
        public TimeScaleType       durationScaleType;
        /// <summary>
        /// boneA is looked up on the host, and boneB on the target captured at start.
        /// </summary>
        public string              boneA;
        public string              boneB;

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
                if (input.TimeUp(durationScaleType, duration, ref ctx.prevTime, ref ctx.passTime))
                {
                    ctx.status = CompStatus.COMPLETE;
                }
                else
                {
                    //update transform
                    var slot = input.host.boneCollection.GetSlot(ctx.boneA);
                    var bullet = input.bullet;
                    bullet.MoveTo(slot.position);
                }
            }
            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private class Context : BTContext, IBulletRenderModifier
        {
            internal double          prevTime;
            internal double          passTime;
            /// <summary>
            /// Captured once in Start, so the link end follows the target that was current when the
            /// node began, even if input.currentTarget changes later.
            /// </summary>
            IModelEntity             _target;
            IBullet                  _bullet;
            internal int             boneA;
            internal int             boneB;

            internal void Start(BulletInput input, BulletAct_LinkTarget def)
            {
                _bullet  = input.bullet;
                boneA    = RoleBone.Hash(def.boneA);
                boneB    = RoleBone.Hash(def.boneB);
                prevTime = input.now;
                passTime = 0;
                status   = CompStatus.RUNING;
                _target   = input.currentTarget;
                // The context registers itself, and Clean removes it again, so the registration
                // lasts only from Start until cleanup.
                _bullet.modifiers.Add(this);
            }

            protected override void Clean()
            {
                base.Clean();
                prevTime = 0;
                passTime = 0;
                _bullet?.modifiers.Remove(this);
                _bullet = null;
            }
            
            /// <summary>
            /// Returns without change when no target was captured or when the rendered object has
            /// no Lighten_Dll among its children.
            /// </summary>
            void IBulletRenderModifier.Modify(IBullet b, GameObject go)
            {
                if (_target == null)
                {
                    return;
                }
                var lighten = go.GetComponentInChildren<Lighten_Dll>();
                // Uses Unity object truthiness, so a destroyed component also counts as missing.
                if (!lighten)
                {
                    return;
                }

                var slot = _target.boneCollection.GetSlot(boneB);
                lighten.endPos = slot.position;
            }
        }
    }
}
