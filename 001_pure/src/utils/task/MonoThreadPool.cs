/*
 * Base MonoBehaviour for a task pool that takes IThreadTask work. Destroying the component clears
 * ThreadSystem.isRunning and then calls the subclass's Stop.
 */
using UnityEngine;
using UnityEngine.UI;
using pure.utils.memory;

namespace pure.utils.task
{
    abstract class MonoThreadPool : MonoBehaviour
    {
        internal abstract void AddTask(IThreadTask t);
        internal abstract int countTasks { get; }
        internal abstract string GetStatus();
        internal abstract void Work(int cnt);
        protected abstract void Stop();

        protected void OnDestroy()
        {
            ThreadSystem.isRunning = false;
            Stop();
        }
    }
}
