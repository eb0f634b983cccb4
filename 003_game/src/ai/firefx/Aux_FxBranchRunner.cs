/*
 * Abstract auxiliary that, once attached to an entity, runs one behaviour-tree branch of a
 * FireFxRoot through its own FxFireRunner, aimed one unit in front of the entity. SetEntity must
 * come before Enter, which builds the runner. Each Tick advances the runner; when it finishes, the
 * completion callback runs and the auxiliary detaches itself.
 */
using game.ai.entity;
using pure.stateMachine;
using pure.ticker;
using pure.utils.mathTools;
using UnityEngine;
using IAuxiliary = pure.stateMachine.IAuxiliary;

namespace game.ai.firefx
{
    public abstract class Aux_FxBranchRunner : IAuxInternalTick, IAuxiliary, ITicker
    {
        public delegate void OnTreeComplete(IModelEntity entity);

        public OnTreeComplete onTreeComplete;

        private IModelEntity _entity;
        private readonly FireFxRoot _root;
        private FxFireRunner _runner;

        protected Aux_FxBranchRunner(FireFxRoot root, pure.behavior.BehaviorTree<FireFxInput, FireFxOutput> runNode)
        {
            _root = root;
            _node = runNode;
        }

        private readonly pure.behavior.BehaviorTree<FireFxInput, FireFxOutput> _node;

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = (IModelEntity) entity;
        }

        void IAuxiliary.Enter()
        {
            var forward = _entity.position + VectorMath.Rotate(Vector3.forward, _entity.orientation);
            _runner = new FxFireRunner(_entity, _root, _node)
                {targetPos = forward};
        }

        void ITicker.Tick(double now)
        {
            _runner.Tick(now);
            if (_runner.Done)//为了确保最后一次已经Tick保险起见还是这个位置
            {
                // A throwing callback is logged and not passed on, and the finally block still
                // detaches this auxiliary.
                try
                {
                    onTreeComplete?.Invoke(_entity);
                }
                catch (System.Exception e)
                {
                    pure.utils.debug.GlobalLogger.Error(e);
                }
                finally
                {
                    _entity.Detach(this);
                }
            }
        }

        void IAuxiliary.Exit()
        {
            // The null check lets Exit run more than once; the callback is dropped so it keeps no
            // references.
            if (_runner != null)
            {
                _runner.Dispose();
                _runner = null;
            }

            onTreeComplete = null;
            System.GC.SuppressFinalize(this);
        }
    }
}
