/*
 * Both OnStart and OnUpdate throw on every call, so running this node always raises an exception.
 */
using System;
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.machine {
    public class AIAct_OnKill : CpxAction {
        public bool playAnim;
        public float duration;
        public int maxAngles;
        public EaseType easeType;
        public float awayDuration;

        protected override void OnStart(CpxInput input, CpxOutput output) { throw new Exception("method should be obsolute"); }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) { throw new Exception("method should be obsolute"); }
    }
}
