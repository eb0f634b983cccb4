/*
 * Tells Lua which interactive object is nearest the character, on every update. find_surround asks
 * the character's own AOI for objects in a square of the configured range and keeps those that
 * aoi_filter accepts. It sorts them by flat distance with a shared comparer and takes the first.
 * OnUpdate compares the pick by reference with the previous one and calls SurroundNpc only when it
 * changes, passing -1 and 0 when nothing is near. The action always reports Running.
 */
using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.stateMachine.machine;
using game.ai.entity;
using game.ai.auxliliary;
using game.mono.data;
using game.lua;
using game.manager;
using pure.utils.mathTools;
using pure.utils.memory;
using game.physic;

namespace game.ai.machine
{
    public sealed class HostAct_DetectSurround : CpxAction
    {
        sealed class Context : RpxContext
        {
            /// <summary>
            /// Last object reported to Lua; it is null at start, so an empty first result sends
            /// nothing.
            /// </summary>
            public object prevpick;
        }

        public float range;

        /// <summary>
        /// One comparer is shared by every instance, and its pos is set just before each sort.
        /// </summary>
        private static readonly obj_comparer s_compare = new obj_comparer();

        private class obj_comparer : ArrayObjectComparer<ISceneObject>
        {
            internal UnityEngine.Vector3 pos;
            protected override int CompareUnit(ISceneObject a, ISceneObject b)
            {
                // Distances are measured in 2D after ToVec2, so a height difference does not
                // change the order.
                float am = (VectorMath.ToVec2(a.position - pos)).sqrMagnitude;
                float bm = (VectorMath.ToVec2(b.position - pos)).sqrMagnitude;
                if (am < bm)
                {
                    return -1;
                }
                return 1;
            }
        }

        private ISceneObject find_surround(IModelEntity model)
        {
            // Uses the model's own AOI rather than the scene-wide one, and works on ISceneObject
            // so that objects which are not entities can be picked.
            var aoi = model.aoi;
            if (aoi == null)
            {
                return null;
            }

            switch (model.mode)
            {
                case ActionMode.Clicked:
                case ActionMode.Execute:
                case ActionMode.Dead:
                case ActionMode.ExecuteSelected:
                    return null;
            }

            using (var box = new RecycleListVO<ISceneObject>())
            {
                var list = box.list;
                UnityEngine.Rect rect = new UnityEngine.Rect();
                UnityEngine.Vector2 vect = UnityEngine.Vector2.one * range;
                rect.position = (VectorMath.ToVec2(model.position) - vect);
                rect.size = vect * 2;
                var pos = model.position;
                aoi.GetObjectInArea(in rect, list, new aoi_filter(model));

                // Sorting is skipped for zero or one entry. Objects at flat distances 3 and 1 sort
                // so the distance-1 object comes first.
                if (list.Count > 1)
                {
                    s_compare.pos = pos;
                    list.Sort(s_compare);
                }

                ISceneObject sel = null;
                if (list.Count > 0)
                {
                    sel = list[0];
                }

                return sel;
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);

            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            var pick = find_surround(model);
            // A reference comparison: only a different instance, or a change to or from null,
            // triggers a Lua call.
            if (!ReferenceEquals(pick, ctx.prevpick))
            {
                ctx.prevpick = pick;
                if (pick != null)
                {
                    BridgeCallLua.SurroundNpc(pick.id, (int)pick.entityType);
                }
                else
                {
                    // -1 and 0 tell Lua that nothing is near.
                    BridgeCallLua.SurroundNpc(-1, 0);
                }
            }
            return BehaviorStatus.Running;
        }

        private struct aoi_filter : IAOIPredicator<ISceneObject>
        {
            private readonly IModelEntity _me;

            internal aoi_filter(IModelEntity model)
            {
                _me = model;
            }

            bool IAOIPredicator<ISceneObject>.Check(ISceneObject o)
            {
                // Entity-only tests are active, interactive and the same nav layer as the
                // character; other scene objects go straight to the nearby data.
                if (o is IModelEntity me)
                {
                    if (!me.active)
                    {
                        return false;
                    }

                    if (!me.interactive)
                    {
                        return false;
                    }

                    if (me.navLayer != _me.navLayer)
                    {
                        return false;
                    }
                }

                NearbyData near = o.nearbyData;
                if (near == null)
                {
                    return false;
                }

                if (!near.isActive)
                {
                    return false;
                }

                if (!near.visible)
                {
                    return false;
                }

                // Each object's own nearby range decides whether the character is close enough;
                // the square query only bounds the candidates.
                return near.range.InRange(_me.position, o.position);
            }
        }
    }
}
