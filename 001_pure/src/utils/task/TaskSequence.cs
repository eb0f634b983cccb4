/*
 * Runs child subtasks one after another over a shared context passed by ref. Enter starts the
 * first child, and MoveNext drives the current child, moving on to the next when it reports that
 * it has finished.
 */
using System.Collections.Generic;
using System.Text;

namespace pure.utils.task
{
    public class TaskSequence<T> : ISubTask<T>
    {
        private readonly List<ISubTask<T>> _children = new List<ISubTask<T>>();
        private int _index;

        public TaskSequence<T> Add(ISubTask<T> task)
        {
            _children.Add(task);
            return this;
        }

        public int GetIndex()
        {
            return _index;
        }

        public ISubTask<T> GetCurrent()
        {
            // Null once every child has finished, and also for an empty sequence.
            return _index < _children.Count ? _children[_index] : null;
        }

        /// <summary>
        /// Resets to the start so the sequence can be reused; only the first child is entered here.
        /// </summary>
        public void Enter(ref T ctx)
        {
            _index = 0;
            if (_index >= _children.Count)
            {
                return;
            }

            _children[0].Enter(ref ctx);
        }

        /// <summary>
        /// When a child finishes, the next child is entered and stepped within the same call, so no
        /// call is spent on the switch. For example, with children A and B, if A returns false then
        /// B is entered and B.MoveNext runs before this returns. Returns false when there are no
        /// more children.
        /// </summary>
        public bool MoveNext(ref T ctx)
        {
            while (true)
            {
                if (_index >= _children.Count)
                {
                    return false;
                }

                if (_children[_index].MoveNext(ref ctx))
                {
                    return true;
                }

                _index++;
                if (_index >= _children.Count)
                {
                    return false;
                }

                _children[_index].Enter(ref ctx);
            }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine(GetType().FullName);
            for (var i = 0; i < _children.Count; i++)
            {
                var child = _children[i];
                // The current child's row is marked with "ok".
                builder.AppendFormat(i == _index ? "{0} : {1} \t ok \r\n" : "{0} : {1} \r\n", i, child);
            }

            return builder.ToString();
        }
    }
}
