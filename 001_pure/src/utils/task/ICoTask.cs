/*
 * Read-only progress, done flag, error flag and error message for a task.
 */
using UnityEngine;

namespace pure.utils.task
{
    public interface ICoTask
    {
        float progress { get; }
        bool isDone { get; }
        bool error { get; }
        string errmsg { get; }
    }
    
}
