/*
 * Reflects a hit back at an attacker inside its sight area. The owner is removed from the hit, and
 * a new hit with the roles swapped runs against the attacker, followed by the OnRebound buff
 * callback.
 */
using game.ai.auxliliary;
using game.ai.entity.handler;
using game.ai.firefx;
using game.ai.machine.vo;
using game.lua;
using game.mono.range;
using UnityEngine;

namespace game.ai.entity
{
    public class HitProof_Rebound : HitProof
    {
        readonly FireFxAct_HitRebound _node;

        readonly FireFxInput _input;
        readonly FireFxOutput _output;
        readonly IAttackSource _source;

        public HitProof_Rebound(FireFxInput i, FireFxOutput o, FireFxAct_HitRebound n) : base(i.ctrl, n.sight)
        {
            _source = i.fxSource;
            _input = i;
            _output = o;
            _node = n;
        }

        public override void OnHit(HitPhase phase, ref HitContext ctx)
        {
            if (phase != HitPhase.OnBeforeHit)
                return;
            
            if (!in_sight(ctx.attacker))
                return;

            ctx.Remove(self); //因为反弹只产生一次，所以无脑清掉自己
            // 免疫伤害也会反弹

            //这里会过滤同种技能（因为当前技能有闪避时间，不会重复释放,但和其他技能没关系），大幅减少逻辑运算（减少反弹频率）
            if (ctx.rebound == null || frame < ctx.rebound.frame)
            {
                // Runs when no rebound has been picked for this hit yet, or when this proof was
                // created on an earlier frame than the picked one, which it then replaces.
                ctx.rebound = this;
                call(ctx);
            }
        }

        private void call(HitContext ctx)
        {
            // Counted even when the attacker is null and nothing is reflected.
            hitCount++;

            var target = ctx.attacker;
            if (target == null)
                return;

            //产生命中动作（server）
            var output = _output.Clone();
            // The reflected hit uses the node's stun for both stun values, with the owner as
            // attacker and the original attacker as target.
            output.hitInfo = new HitInfo()
                .SetStun(_node.stun, _node.stun)
                .SetAttacker(self)
                .SetSelf(target)
                .SetSource(HitSource.Rebound);

            new HitRunner(_node)
                .SetTarget(self, target)
                .SetStun(_node.stun, _node.stun)
                .SetForceFight(false)
                .SetInput(_input, output)
                .OnHit();


            //坑爹的回调
            BridgeSkillUtils.CallBuff(self.id, target.id, BuffPhase.OnRebound, _source);
        }
    }
}
