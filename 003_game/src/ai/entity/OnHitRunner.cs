/*
 * Runs a firefx action's children for the entity it is attached to, without applying any hit
 * reaction. SetInput copies the input and output, and SetAttacher stores the attacher and the hit
 * context. Enter runs the tree once and detaches unless a child is still Running, and Tick keeps
 * advancing the tree until it finishes. Exit disposes the copies.
 */
using System;
using game.ai.firefx;
using pure.behavior;
using pure.stateMachine;
using pure.ticker;

namespace game.ai.entity
{
    public class OnHitRunner : IAuxInternalTick, IBTRunner
    {
        private FireFxInput  _input;
        private FireFxOutput _output;

        private IModelEntity _entity;
        private IModelEntity _self;
        private readonly FirefxAction _node;

        private HitContext _hitCtx;

        public OnHitRunner(FirefxAction src)
        {
            _node = src;
        }

        /// <summary>
        /// Unlike HitRunner's SetInput, the output copy is not reset; the input copy takes its work
        /// data from the original input's root.
        /// </summary>
        public OnHitRunner SetInput(FireFxInput input, FireFxOutput output)
        {
            _input  = input.Clone();
            _output = output.Clone();

            _input.workData = input.root.GetWorkData();
            return this;
        }

        public OnHitRunner SetAttacher(IModelEntity me, HitContext ctx)
        {
            _self = me;
            _hitCtx = ctx;
            return this;
        }

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = entity as IModelEntity;
        }

        /// <summary>
        /// Failure and Success both end the runner after this first pass; only Running leaves it
        /// attached for Tick.
        /// </summary>
        public void Enter()
        {
            var status = update_tree(_node, _input, _output);
            if (status == BehaviorStatus.Failure)
            {
                _entity.Detach(this);
                Done = true;
                return;
            }

            if (status != BehaviorStatus.Running)
            {
                Done = true;
                _entity.Detach(this);
            }
        }

        /// <summary>
        /// Complete children are skipped, the first Failure or Running stops the pass, and an
        /// unknown status throws.
        /// </summary>
        private static BehaviorStatus update_tree(FirefxAction node, FireFxInput input, FireFxOutput output)
        {
            for (int i = 0, n = node.numChildren; i < n; i++)
            {
                var child = node.GetChildAt(i);
                if (child.GetStatus(input) == pure.database.tree.CompStatus.COMPLETE)
                {
                    continue;
                }

                var status = child.Update(input, output);
                switch (status)
                {
                case BehaviorStatus.Success:
                    break;
                case BehaviorStatus.Failure:
                case BehaviorStatus.Running:
                    return status;
                default:
                    throw new ArgumentOutOfRangeException();
                }
            }

            return BehaviorStatus.Success;
        }

        /// <summary>
        /// Each tick stamps the time into the input and resumes the tree until it stops running.
        /// </summary>
        void ITicker.Tick(double now)
        {
            _input.now = now;
            var status = update_tree(_node, _input, _output);
            if (status != BehaviorStatus.Running)
            {
                _entity.Detach(this);
                Done = true;
            }
        }

        /// <summary>
        /// The null checks allow Exit before SetInput.
        /// </summary>
        public void Exit()
        {
            if (_input != null)
            {
                _input.Dispose();
            }

            if (_output != null)
            {
                _output.Dispose();
            }
        }

        void IRunner.Pause()
        {
        }

        void IRunner.Resume()
        {
        }

        public bool Done { get; private set; }
        public int  runnerId { get; private set; }
        public int  sourceId { get; private set; }
        public string sourceKey { get; private set; }
    }
}
