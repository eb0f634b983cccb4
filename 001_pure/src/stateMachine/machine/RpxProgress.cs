/*
 * Wraps an IEnumerator as a behavior context: Start stores it and marks it running, each MoveNext
 * advances one step, and once it ends, or none was set, the status turns complete and Success is
 * returned.
 */
using System.Collections;
using pure.behavior;
using pure.database.tree;

namespace pure.stateMachine.machine
{
    public sealed class RpxProgress : RpxContext
    {
        private IEnumerator _process;

        public void Start(IEnumerator process)
        {
            _process = process;
            status = CompStatus.RUNING;
        }

        public BehaviorStatus MoveNext()
        {
            if (_process != null && _process.MoveNext()) return BehaviorStatus.Running;
            _process = null;
            status = CompStatus.COMPLETE;
            return BehaviorStatus.Success;
        }

        protected override void Clean()
        {
            _process = null;
        }
    }
}
