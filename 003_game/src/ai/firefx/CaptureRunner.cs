/*
 * Runs the children of one bullet action node as a sequence for a given attacker and target, using
 * its own cloned input and output. SetInput and SetTarget must come before Enter. Enter runs a
 * first pass at once, and Tick repeats the pass with the current time until a pass ends with
 * anything but Running, after which Done stays true. Exit disposes the clones.
 */
using System;
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.ticker;

namespace game.ai.firefx
{
    public class CaptureRunner : IBTRunner
    {
        #region IBTAction

        public bool Done { get; private set; }

        #endregion

        #region IRunner

        public int runnerId { get; private set; }

        public int sourceId { get; private set; }

        public string sourceKey { get; private set; }

        #endregion
        #region properties

        private readonly BulletAction _node;

        private FireFxInput _input;

        private FireFxOutput _output;

        private IModelEntity _attacker;

        private IModelEntity _currentTarget;

        #endregion
        #region base API
        

        public CaptureRunner(BulletAction src)
        {
            _node = src;
        }

        public CaptureRunner SetInput(FireFxInput input, FireFxOutput output)
        {
            _input = input.Clone();
            _output = output.Clone();
            // The clone takes its work data from the original input's root.
            _input.workData = input.root.GetWorkData();
            return this;
        }

        public CaptureRunner SetTarget(IModelEntity me, IModelEntity target)
        {
            _attacker = me;
            _currentTarget = target;
            return this;
        }

        #endregion
        #region IRunner

        public void Enter()
        {
            _input.currentTarget = _currentTarget;

            var status = update_tree(_node, _input, _output);
            if (status != BehaviorStatus.Running)
                Done = true;
        }

        /// <summary>
        /// Children already COMPLETE for this input are skipped, a Success moves on to the next
        /// child, and Failure or Running ends the pass with that status; if every child succeeds,
        /// the pass succeeds. For example, with three children where the first is complete and the
        /// second returns Running, the pass returns Running. Once the second and third succeed, it
        /// returns Success and the runner is done.
        /// </summary>
        private static BehaviorStatus update_tree(BulletAction node, FireFxInput input, FireFxOutput output)
        {
            for (int i = 0, iMax = node.numChildren; i < iMax; i++)
            {
                var child = node.GetChildAt(i);
                if (child.GetStatus(input) == CompStatus.COMPLETE)
                    continue;

                BehaviorStatus s = child.Update(input, output);

                switch (s)
                {
                    case BehaviorStatus.Success:
                        break;
                    case BehaviorStatus.Failure:
                    case BehaviorStatus.Running:
                        return s;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return BehaviorStatus.Success;
        }

        void IRunner.Pause()
        {
        }

        void IRunner.Resume()
        {
        }

        #endregion

        #region IUpdate

        public void Tick(double now)
        {
            if (Done)
                return;
            _input.now = now;

            var status = update_tree(_node, _input, _output);
            if (status != BehaviorStatus.Running)
                Done = true;
        }

        #endregion

        #region helper function

        public void Exit()
        {
            if (_input != null)
                _input.Dispose();

            if (_output != null)
                _output.Dispose();

            Done = true;
        }

        #endregion
    }
}
