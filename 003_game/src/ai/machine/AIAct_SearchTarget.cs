/*
 * Finds the nearest entity in sight that matches configured entity, NPC and relation masks, and
 * stores it in the chosen target slot. OnStart picks a sight from the scene's place setting, the
 * NPC data or a default, and sets the search range to 1.5 times its radius. Each update queries
 * the AOI over a square of that half-size, lets aoi_filter reject unsuitable entities and keeps
 * the smallest squared distance. When nothing passes, the slot keeps its previous target.
 */
using UnityEngine;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using game.ai.entity;
using game.physic;
using game.mono.range;
using game.mono.data;
using game.manager;
using pure.utils.mathTools;
using pure.utils.memory;

namespace game.ai.machine
{
    public class AIAct_SearchTarget : CpxAction
    {
        class Context : RpxContext
        {
            public float range;
            public SightData sight;
        }

        /// <summary>
        /// Slot written by the search. type, relation and npcType are matched with a bitwise and,
        /// so one action can accept several kinds at once.
        /// </summary>
        public TargetType targetType;
        public EntityType type;
        public Relation relation;
        public NpcType npcType;
        public bool usePlaceSetting;

        /// <summary>
        /// Order of choice: the place setting when enabled and present, then the NPC's own sight,
        /// then a round default.
        /// </summary>
        private SightData get_sight(IModelEntity en)
        {
            if (usePlaceSetting)
            {
                var setting = SceneCenter.autoSetting;
                if (setting)
                {
                    return setting.sight;
                }
            }

            if (en.data is Aux_Npc auxNpc)
            {
                return auxNpc.sight;
            }

            // Default sight; with radius 8 the search square from OnStart reaches 12 on each side
            // of the character.
            return new SightData(SightShape.Round, 8, 60, 1, Vector3.zero);
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);

            ctx.sight = get_sight(model);
            // The square is wider than the sight, so the sight test, not the box, sets the limit.
            ctx.range = ctx.sight.radius * 1.5f;
            ctx.status = CompStatus.RUNING;
        }

        private void move_next(Context ctx, IModelEntity model)
        {
            if (ctx.status != CompStatus.RUNING)
            {
                return;
            }

            IAoi aoi = SceneCenter.aoi;
            if (aoi == null)
            {
                return;
            }

            // The list comes from a pooled box disposed at the end of the block; only the chosen
            // entity is kept.
            using (var box = new RecycleListVO<IModelEntity>())
            {
                var list = box.list;
                Rect rect = new Rect();
                Vector2 vect = Vector2.one * ctx.range;
                rect.position = (VectorMath.ToVec2(model.position) - vect);
                rect.size = (vect * 2);
                aoi.GetObjectInArea(in rect, list, new aoi_filter(model, this, ctx.sight));

                IModelEntity ret = null;

                float dist = float.PositiveInfinity;
                for (int i = 0; i < list.Count; i++)
                {
                    var other = list[i];
                    float t = (other.position - model.position).sqrMagnitude;
                    if (t < dist)
                    {
                        ret = other;
                        dist = t;
                    }
                }

                if (ret != null)
                {
                    // Overwrites the slot only with a found entity; an empty search leaves it
                    // unchanged.
                    model.targets.Set(targetType, ret);
                }
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<Context>(input);
            move_next(ctx, model);
            return ctx.status.Get();
        }

        private struct aoi_filter : IAOIPredicator<IModelEntity>
        {
            private IModelEntity _me;
            /// <summary>
            /// Held so the filter can read the action's configured masks.
            /// </summary>
            private AIAct_SearchTarget _cpx;
            private SightData _sight;

            internal aoi_filter(IModelEntity model, AIAct_SearchTarget cpx, SightData sight)
            {
                _me = model;
                _cpx = cpx;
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

                // With type set to several flags, a candidate passes when its entityType shares at
                // least one bit with them.
                if ((m.entityType & _cpx.type) == 0)
                {
                    return false;
                }

                // NPCs must also match npcType; other entity types skip this test.
                if ((m.entityType & EntityType.Npc) != 0)
                {
                    if ((m.npcType & _cpx.npcType) == 0)
                    {
                        return false;
                    }
                }

                // Drops are judged by the pickup rules for the host instead of by relation. Every
                // other entity must share a bit with the configured relation.
                if (m.data is Aux_Drop drop)
                {
                    IModelEntity me = _me;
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
                }
                else
                {
                    if ((_me.GetRelationTo(m) & _cpx.relation) == 0)
                    {
                        return false;
                    }
                }

                if (!_sight.InSight(_me, m, SightWork.CanSee))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
