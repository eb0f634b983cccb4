/*
 * Keeps the host's focus slot pointing at the nearest entity that passes aoi_filter. Each search
 * first caches the Aux_Sense attachment and its sight. It clears a focus that fails is_valid, and
 * returns early for a valid one set less than 3 time units ago. Then find_focus queries the AOI
 * over a square of the sight radius and picks the smallest squared distance. The slot is rewritten
 * with the current time only when the result is a different entity. With once set, the search runs
 * a single time in OnStart; otherwise every update searches.
 */
using UnityEngine;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using game.ai.entity;
using game.ai.auxliliary;
using pure.stateMachine;
using game.mono.range;
using game.mono.data;
using game.physic;
using game.manager;
using pure.utils.mathTools;
using pure.utils.memory;

namespace game.ai.machine
{
    public class HostAct_DetectFocus : CpxAction
    {
        /// <summary>
        /// sight is copied from sense when sense is first found; Clean drops sense so the next run
        /// fetches it again.
        /// </summary>
        class Context : RpxContext
        {
            public SightData sight;
            public Aux_Sense sense;
            public IModelEntity host;

            protected override void Clean()
            {
                base.Clean();
                sense = null;
            }
        }

        /// <summary>
        /// Masks compared with a bitwise and against a candidate's entityType, npcType and
        /// relation.
        /// </summary>
        public EntityType entityType;
        public NpcType npcType;
        public Relation relation;
        public bool once;

        private void do_search(double now, Context ctx, IModelEntity model)
        {
            // Without an Aux_Sense no search happens and the slot is left as it is.
            ensure_sense(ctx, model);
            if (ctx.sense == null)
            {
                return;
            }

            var slot = model.targets.GetSlot(TargetType.HostFocus);

            ctx.host = model;
            var focus = slot.entity;
            bool valid = focus != null && is_valid(ctx, focus);
            // Slot times use input.now: a valid focus set at 10 returns early at 12 and is
            // searched again at 13.
            if (valid && (now - slot.time) < 3)
            {
                return;
            }

            if (!valid && focus != null)
            {
                model.targets.Set(TargetType.HostFocus, null);
                focus = null;
                Debug.Log("remove dead");
            }

            // When a search finds the same entity it returns without a new time, so after the
            // hold-off the search repeats on every update until the focus changes.
            var newFocus = find_focus(ctx, model);
            if (ReferenceEquals(focus, newFocus))
            {
                return;
            }

            // A null result is written too, which clears a focus that find_focus no longer
            // returns.
            model.targets.Set(TargetType.HostFocus, newFocus, now);
        }

        IModelEntity find_focus(Context ctx, IModelEntity model)
        {
            var aoi = SceneCenter.aoi;
            if (aoi == null)
            {
                return null;
            }

            // The host searches for nothing while in these modes, so a null result follows.
            switch (model.mode)
            {
                case ActionMode.Clicked:
                case ActionMode.Execute:
                case ActionMode.Dead:
                case ActionMode.ExecuteSelected:
                    return null;
            }

            using (var box = new RecycleListVO<IModelEntity>())
            {
                var list = box.list;
                Rect rect = new Rect();
                // The square's half-size is the sight radius with no margin; entities outside it
                // are never listed, even when they are within the sense circle.
                Vector2 vect = Vector2.one * ctx.sight.radius;
                rect.position = (VectorMath.ToVec2(model.position) - vect);
                rect.size = vect * 2;
                var pos = model.position;
                aoi.GetObjectInArea(in rect, list, new aoi_filter(ctx, model, this));

                float dist = float.PositiveInfinity;
                IModelEntity min = null;

                for (int i = 0; i < list.Count; i++)
                {
                    var other = list[i];
                    float t = (other.position - pos).sqrMagnitude;
                    if (t < dist)
                    {
                        min = other;
                        dist = t;
                    }
                }

                return min;
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            if (once)
            {
                do_search(input.now, ctx, model);
                // Runs a single search, then the status leaves Running so OnUpdate skips
                // searching.
                ctx.status = CompStatus.COMPLETE;
            }
            else
            {
                ctx.status = CompStatus.RUNING;
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            // In continuous mode the status remains Running, so OnUpdate searches on every tick.
            if (ctx.status == CompStatus.RUNING)
            {
                var model = input.GetEntity<IModelEntity>();
                do_search(input.now, ctx, model);
            }
            return ctx.status.Get();
        }

        /// <summary>
        /// Returns early once the sense is cached. A missing Aux_Sense leaves both fields unset,
        /// and it is looked up again on the next call.
        /// </summary>
        private static void ensure_sense(Context ctx, IComplexEntity model)
        {
            if (ctx.sense != null)
            {
                return;
            }

            ctx.sense = model.GetAttach<Aux_Sense>();
            if (ctx.sense == null)
            {
                return;
            }

            ctx.sight = ctx.sense.sight;
        }

        bool is_valid(Context ctx, IModelEntity target)
        {
            if (target != null)
            {
                return new aoi_filter(ctx, ctx.host, this).Check(target);
            }
            return false;
        }

        private struct aoi_filter : IAOIPredicator<IModelEntity>
        {
            private IModelEntity _me;
            private HostAct_DetectFocus _cpx;
            private SightData _sight;
            private Aux_Sense _sense;

            internal aoi_filter(Context ctx, IModelEntity model, HostAct_DetectFocus cpx)
            {
                _me = model;
                _cpx = cpx;
                _sight = ctx.sight;
                _sense = ctx.sense;
            }

            /// <summary>
            /// The cheap flag tests run before the relation and sight checks.
            /// </summary>
            public bool Check(IModelEntity e)
            {
                if (e == null)
                {
                    return false;
                }

                if (ReferenceEquals(e, _me))
                {
                    return false;
                }

                if (_sense == null)
                {
                    return false;
                }

                if (!e.active)
                {
                    return false;
                }

                if ((e.entityType & _cpx.entityType) == 0)
                {
                    return false;
                }

                if (!e.focusable)
                {
                    return false;
                }

                if ((e.entityType & EntityType.Npc) != 0)
                {
                    if ((e.npcType & _cpx.npcType) == 0)
                    {
                        return false;
                    }
                }

                // Unlike the search actions, this filter does not exclude Dead here, but it does
                // exclude Plot.
                switch (e.mode)
                {
                    case ActionMode.Clicked:
                    case ActionMode.Execute:
                    case ActionMode.Plot:
                        return false;
                }

                if ((_me.GetRelationTo(e) & _cpx.relation) == 0)
                {
                    return false;
                }

                // Anything within the sense circle passes without a sight test: circle 2 and
                // distance 1.5 give 2.25 <= 4. Otherwise the entity must be in sight.
                if ((_me.position - e.position).sqrMagnitude <= _sense.circle.Sqr())
                {
                    return true;
                }

                return _sight.InSight(_me, e, SightWork.CanSee);
            }
        }
    }
}
