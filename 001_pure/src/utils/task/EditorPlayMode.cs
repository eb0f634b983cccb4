/*
 * Holds a play-mode change callback and a flag that only this class can set.
 */
using System;

namespace pure.utils.task
{
    public static class EditorPlayMode
    {
        public static Action OnPlayModeChanged;

        public static bool isPlaying { get; private set; }
    }
}
