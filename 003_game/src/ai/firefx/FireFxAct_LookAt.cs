/*
 * Tree action that turns the host toward a point in one step: the runner's fire point, the host's
 * current target, or the scene's follow target.
 */
using System;
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using UnityEngine;

namespace game.ai.firefx
{
    public sealed class FireFxAct_LookAt : FirefxAction
    {
        public FxLookMode mode;

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            Vector3 look;
            switch (mode)
            {
                case FxLookMode.TargetPos:
                    look = input.ctrl.targetPos;
                    break;
                case FxLookMode.Current:
                    var target = input.host.targets.Get(TargetType.Current);
                    // Without a current target, or below without a follow target, it falls back to
                    // the fire point, so the host still turns.
                    look = target != null ? target.position : input.ctrl.targetPos;
                    break;
                case FxLookMode.Host:
                    var t = SceneCenter.followTarget;
                    look = t != null ? t.position : input.ctrl.targetPos;
                    break;
                default: 
                    // An unlisted mode throws and the host is not turned.
                    throw new ArgumentOutOfRangeException();
            }

            input.host.LookAt(look);
            context.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
