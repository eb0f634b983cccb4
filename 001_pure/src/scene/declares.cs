/*
 * Scene callback delegates, plus a component contract that reports a packing error through an out
 * string.
 */
using UnityEngine;

namespace pure.scene
{
    public delegate string GetSceneInfoCallback();

    public delegate void HotfixExceptionCallback(string condition, string trackBack, LogType type);

    public interface ICheckableComponent
    {
        bool PackHasError(out string str);
    }
}
