/*
 * Compares a stat of a chosen entity with value, optionally as a fraction of that stat's maximum.
 * OnStart picks the entity (the host, the followed hero or one of the host's targets). The step is
 * Running if an entity is found and Failed if not. The first OnUpdate then reads the stat and
 * returns the outcome.
 */
using System;
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.utils.enumeration;
using pure.utils.mathTools;
using CompStatus = pure.database.tree.CompStatus;

namespace game.ai.scenetree
{
    public sealed class SceneCon_Property : SceneActBase
    {
        private class Context : BTContext
        {
            internal IModelEntity target;
        }


        public PropertySource sourceType;
        public TargetType target;
        public int property;

        public ValueCompareType compare;

        public float value;
        public bool isPercent;

        public bool debug;
        public bool useDebug;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            switch (sourceType)
            {
                case PropertySource.Host:
                    ctx.target = input.host;
                    break;
                case PropertySource.Hero:
                    ctx.target = SceneCenter.followTarget as IModelEntity;
                    break;
                case PropertySource.Target:
                    ctx.target = input.host.targets.Get(target);
                    break;
                default:
                    // A sourceType value not handled above is a setup error and throws.
                    throw new ArgumentOutOfRangeException();
            }

            ctx.status = ctx.target != null ? CompStatus.RUNING : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                // The result is returned without being stored, so each update while Running reads
                // the stat again.
                if (!check(ctx))
                {
                    return BehaviorStatus.Failure;
                }
                return BehaviorStatus.Success;
            }

            return ctx.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }

        private bool check(Context ctx)
        {
            var current = ctx.target.propertyCollection.Get(property);
            if (isPercent)
            {
                // The maximum is read from the stat that PropertyData names as the maximum for
                // this property.
                var max = PropertyData.GetMaxProperty(property);
                var maxRaw = ctx.target.propertyCollection.Get(max);
                // NaN or a maximum under 0.01 is replaced by 1, so the division stays finite. For
                // example, a stat of 30 with a maximum of 120 gives 0.25, but with a maximum of 0
                // the raw 30 is compared.
                if (Single.IsNaN(maxRaw) || maxRaw < .01f)
                {
                    maxRaw = 1;
                }

                current = current / maxRaw;
            }

            return current.Compare(value, compare);
        }
    }
}
