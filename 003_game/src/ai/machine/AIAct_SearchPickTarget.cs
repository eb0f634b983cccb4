/*
 * Picks the nearest pickable drop the character can see and stores it as the current target.
 * OnStart fixes a search range and sight from the NPC data, or uses a round default. Every update
 * queries the scene's AOI over a square around the character, filtered by aoi_filter. Among the
 * accepted drops the smallest squared distance wins; if none pass, the current target is left
 * unchanged. The status stays Running, so the search repeats each tick.
 */
using UnityEngine;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using game.ai.entity;
using game.physic;
using game.lua;
using game.mono.range;
using game.mono.data;
using game.manager;
using pure.utils.mathTools;
using pure.utils.memory;

namespace game.ai.machine
{
    public class AIAct_SearchPickTarget : CpxAction
    {
        class Context : RpxContext
        {
            public float range;
            public SightData sight;
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            if (model.data is Aux_Npc auxNpc)
            {
                // The box reaches 1.5 times the sight radius, so radius 10 gives a 30 by 30
                // square; the sight test in the filter still decides what counts.
                ctx.range = auxNpc.sight.radius * 1.5f;
                ctx.sight = auxNpc.sight;
            }
            else
            {
                // Fallback for models without NPC data: a fixed range of 10 and a round sight.
                ctx.range = 10;
                ctx.sight = new SightData(SightShape.Round, 10, 60, 1, Vector3.zero);
            }

            ctx.status = CompStatus.RUNING;
        }

        private static void search(Context ctx, IModelEntity model)
        {
            // Only searches while Running; nothing in this action changes the status after
            // OnStart.
            if (ctx.status != CompStatus.RUNING)
            {
                return;
            }

            IAoi aoi = SceneCenter.aoi;
            if (aoi == null)
            {
                return;
            }

            using (var box = new RecycleListVO<IModelEntity>())
            {
                var list = box.list;
                Rect rect = new Rect();
                // The corner is the 2D position minus range on both axes and the size is twice
                // range, so the square is centred on the character.
                Vector2 vect = Vector2.one * ctx.range;
                rect.position = (VectorMath.ToVec2(model.position) - vect);
                rect.size = vect * 2;
                aoi.GetObjectInArea(in rect, list, new aoi_filter(model, ctx.sight));

                IModelEntity ret = null;

                float dist = float.PositiveInfinity;
                for (int i = 0; i < list.Count; i++)
                {
                    var other = list[i];
                    // Squared distance avoids a square root and keeps the same order; with drops
                    // at 2 and 3 units, 4 < 9 picks the first.
                    float t = (other.position - model.position).sqrMagnitude;
                    if (t < dist)
                    {
                        ret = other;
                        dist = t;
                    }
                }

                if (ret != null)
                {
                    model.targets.Set(TargetType.Current, ret);
                }
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            search(ctx, model);
            return ctx.status.Get();
        }

        /// <summary>
        /// Tests run from cheap flag checks to the sight test and the Lua call, which are reached
        /// only by drops that passed everything before them.
        /// </summary>
        private struct aoi_filter : IAOIPredicator<IModelEntity>
        {
            private IModelEntity _me;
            private SightData _sight;

            internal aoi_filter(IModelEntity model, SightData sight)
            {
                _me = model;
                _sight = sight;
            }

            bool IAOIPredicator<IModelEntity>.Check(IModelEntity m)
            {
                if (ReferenceEquals(m, _me))
                {
                    return false;
                }

                if (m.isDisposed)
                {
                    return false;
                }

                switch (m.mode)
                {
                    case ActionMode.Clicked:
                    case ActionMode.Execute:
                    case ActionMode.Dead:
                        return false;
                }

                if (!(m.data is Aux_Drop drop))
                {
                    return false;
                }

                // The drop check needs a host entity. A non-host character uses the entity in its
                // Follow slot, and is rejected when that slot is empty or does not hold a host.
                var me = _me;
                if (!me.isHost)
                {
                    me = _me.targets.Get(TargetType.Follow);
                }

                if (me == null || !me.isHost)
                {
                    return false;
                }

                if (!drop.Check(me, DropCheckMode.Default))
                {
                    return false;
                }

                if (!_sight.InSight(_me, m, SightWork.CanSee))
                {
                    return false;
                }

                // Lua has the final say, keyed by this character's id and the drop's id.
                if (!BridgeCallLua.CheckBetPick(_me.id, drop.dropId))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
