/*
 * Finishes the login flow by hiding the bar, opening the entrance and then starting the SDK login,
 * in that order. The first error stops the rest and is copied onto this step.
 */
using System.Collections;

namespace game.entry
{
    class LoginState_Step3 : GameLoginTask
    {
        protected override IEnumerator Run()
        {
            GameTask task = new GameTask_Sequence
            {
                indent = indent + 1,
                tasks = new GameTask[]
                {
                    new LoginNode_HideBar(),
                    new LoginNode_OpenEntrance(),
                    new LoginNode_SdkLogin()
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
