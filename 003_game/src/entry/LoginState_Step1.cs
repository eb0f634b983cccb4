/*
 * Shows the login bar through a one-element sequence, mirroring its progress and copying its error
 * and message onto this step.
 */
using System.Collections;

namespace game.entry
{
    class LoginState_Step1 : GameLoginTask
    {
        protected override IEnumerator Run()
        {
            GameTask task = new GameTask_Sequence
            {
                indent = indent + 1,
                tasks = new GameTask[]
                {
                    new LoginNode_ShowBar()
                }
            };
            for (IEnumerator e = task.Execute(); e.MoveNext();)
            {
                this.progress = task.progress;
                yield return null;
            }
            this.errmsg = task.errmsg;
            this.error = task.error;
            this.isDone = true;
        }
    }
}
