/*
 * Runs a GameLogin with reload off, one indent deeper, until its Start coroutine ends; nothing
 * from the login is copied onto this task.
 */
using System.Collections;

namespace game.entry
{
    class BeginTask_Login : GameTask
    {
        protected override IEnumerator Run()
        {
            var login = new GameLogin
            {
                indent = indent + 1,
                reload = false
            };
            for (IEnumerator e = login.Start(); e.MoveNext();)
                yield return null;
        }
    }
}
