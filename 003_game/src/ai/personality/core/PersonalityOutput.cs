/*
 * Holds the one result a personality tree pass produces, the task the NPC should take next. Reset
 * clears it between passes, and disposing only marks the object as disposed.
 */
using game.ai.personality.task;
using pure.behavior;
using System;

namespace game.ai.personality.core
{
    public class PersonalityOutput : IBehaviorOutput, IDisposable
    {

        /// <summary>
        /// Action nodes overwrite this; the last node to succeed in a pass decides the task.
        /// </summary>
        public NpcTask nextTask;


        public void Reset()
        {
            nextTask = null;
        }

        bool _disposed;
        ~PersonalityOutput()
        {
            do_dispose();
        }

        void do_dispose()
        {
            // The flag makes repeated disposal, or finalization after Dispose, a no-op.
            if (_disposed)
                return;
            _disposed = true;
        }
        public void Dispose()
        {
            do_dispose();
            GC.SuppressFinalize(this);
        }
    }
}
