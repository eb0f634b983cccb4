/*
 * Keeps one entity's hit proofs in insertion order and passes each hit phase through them. Set
 * must assign the entity before Add, because Add rejects proofs owned by any other entity.
 */
using System;
using System.Collections.Generic;
using pure.database;
using pure.utils.memory;

namespace game.ai.entity
{
    public class HitProofCollection : IDisposable
    {
        #region properties

        public IModelEntity entity { get; private set; }

        private readonly List<IHitProof> _list = new List<IHitProof>();

        #endregion
        #region base API

        public HitProofCollection Set(IModelEntity value)
        {
            entity = value;
            return this;
        }

        #endregion
        #region IHitProof

        public HitProofCollection Add(IHitProof hit)
        {
            // Null is ignored, and a proof owned by a different entity throws.
            if (hit == null)
                return this;
            if (hit.self != entity)
                throw new Exception("wrong hit proof vo");
            _list.Add(hit);
            return this;
        }

        public void Remove(IHitProof hit)
        {
            // Silently ignores null and proofs of other entities.
            if (hit == null || hit.self != entity)
                return;
            _list.Remove(hit);
        }

        public void OnHit(HitPhase phase, ref HitContext ctx)
        {
            // Null entries are purged first. Proofs then run in order, and once one removes the
            // current target the rest are skipped.
            ArrayUtils.RemoveOn(_list, new RemoveStruct());

            for (int i = 0; i < _list.Count; i++)
            {
                _list[i].OnHit(phase, ref ctx);
                //这里使用break而不是return是因为，只有结束才要清楚，增加hitCount在对象方法中
                if (ctx.removed)
                    break;
            }
        }

        public void ClearTemp()
        {
            var seq = _list;
            if (seq.Count == 0)
                return;
            
            ArrayUtils.RemoveOn(_list, new RemoveStruct());
            // Iterates a pooled copy because Exit removes the proof from _list, which would shift
            // indexes during the loop.
            using var vo = new RecycleListVO<IHitProof>();
            var src = vo.list;
            src.AddRange(seq);
            for (int i = 0, iMax = src.Count; i < iMax; i++)
            {
                var v = src[i];
                if (v.temp)
                    v.Exit();
            }
        }

        private struct RemoveStruct : ArrayUtils.ICheck<IHitProof>
        {
            public bool Check(IHitProof v)
            {
                return v == null;
            }
        }

        #endregion

        #region helper function

        private void do_dispose()
        {
        }

        ~HitProofCollection()
        {
            do_dispose();
        }

        public void Dispose()
        {
            do_dispose();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
