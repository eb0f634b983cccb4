/*
 * A shield buff that absorbs a limited number of hits. It reads its sight shape, hit limit and
 * prefab names from a Lua table and registers itself as a hit-proof on entry. Each damage hit that
 * comes from inside the sight area is removed from the hit context and counted. When the count
 * reaches the limit, it switches to a death model and, once the death time is up, removes the buff
 * through the Lua bridge and detaches itself.
 */
using game.ai.entity;
using pure.stateMachine;
using game.mono.range;
using game.physic;
using pure.utils.memory;
using UnityEngine;
using XLua;
using game.ai.firefx;
using game.lua;
using pure.utils.debug;

namespace game.ai.auxliliary
{
    public class AuxBuff_GoldBell: TimeoutAuxiliary,IAuxBuff,IHitProof
    {
        GameObject _model;
        SightData _sight;
        readonly int _maxHit;
        int _cntHit;
        readonly string _deadPrefab;
        readonly float _deadTime;
        bool _dead;
        double _deadDue;

        public long buffId { get; }
        public IModelEntity self { get { return entity; } }

        public bool temp { get { return false; } }

        public AuxBuff_GoldBell(long id, double due, LuaTable tb) : base(due)
        {
            buffId = id;
            // The keys sight, maxHit, prefab, deadPrefab and deadTime must exist in the Lua table;
            // values missing from the table arrive as type defaults.
            _sight = tb.Get<SightData>("sight");
            _maxHit = tb.Get<int>("maxHit");
            var prefab = tb.Get<string>("prefab");
            _deadPrefab = tb.Get<string>("deadPrefab");
            _deadTime = tb.Get<float>("deadTime");

            _model = load(prefab);
        }

        private static GameObject load(string prefab)
        {
            return null;
        }

        protected override void OnEnter()
        {
            entity.hitProofCollection.Add(this);
        }

        

        protected override void OnExit()
        {
            entity.hitProofCollection.Remove(this);
            if (_model)
            {
                GameObjectPool.Back(_model);
            }
        }

        protected override void OnUpdate(double now)
        {
            // The death phase takes precedence: once the death due time is reached, the buff
            // finalizes instead of following the entity.
            if (_dead && now >= _deadDue)
            {
                finailize();
                return;
            }
            if (!_model) { return; }
            _model.transform.position = entity.position;
        }

        private void finailize()
        {
            // The Lua side is told to remove the buff, and the auxiliary is detached from the
            // entity here rather than left to time out.
            BridgeSkillUtils.RemoveBuff(entity.id, buffId);
            entity.Detach<AuxBuff_GoldBell>(this);
        }

        void IHitProof.Exit()
        {

        }

        void play_dead()
        {
            // Guards against a second death, since hits can keep counting past maxHit while the
            // death model plays.
            if (_dead) { return; }
            _dead = true;
            if (_model)
            {
                GameObjectPool.Back(_model);
            }
            _model = load(_deadPrefab);
            if (!_model){ return; }
            // _deadDue is set only when a death model loaded; otherwise it keeps its previous
            // value, which is 0 unless set earlier, so the next update finalizes at once.
            _deadDue = entity.time.time + _deadTime;
            _model.transform.position = entity.position;
        }

        public void OnHit(HitPhase phase, ref HitContext ctx)
        {
            if (phase != HitPhase.OnDamage) { return; }

           
            // Only attackers inside the configured sight area are absorbed; other hits pass
            // through unchanged.
            if (!_sight.InSight(entity, ctx.attacker, SightWork.Hit)) { return; }
            // Removing self from the context cancels the damage to this entity. For example, with
            // maxHit 3 the third absorbed hit triggers play_dead.
            ctx.Remove(self);
            _cntHit++;
            if(_cntHit >= _maxHit)
            {
                play_dead();
            }

        }
    }
}
