/*
 * Runs the first-start sequence. It builds four begin tasks (config, system init, app rotation,
 * login), wraps them in a GameTask_Sequence one indent deeper, and steps it once per frame inside
 * an EntryPrint scope. A failed sequence only logs its message before the enumerator ends.
 */
using System.Collections;
using pure.utils.debug;

namespace game.entry
{
    public class AppEntryStarter:IEntryStart,ITreeTask
    {
        public int indent => 0;
        private static GameTask[] get_task()
        {
            // A fresh array is built on every call, so each Start runs new task instances.
            return new GameTask[]
            {
                new BeginTask_LoadConfig(),
                new BeginTask_InitSystem(),
                new BeginTask_RotateApp(),
                new BeginTask_Login()
            };
        }
        public IEnumerator Start()
        {
            using (new EntryPrint(this))
            {
                var task = new GameTask_Sequence() { tasks = get_task() };
                task.indent = indent + 1;
                var s = task.Execute();
                while (s.MoveNext()) yield return null;
                if (task.error)
                {
                    GlobalLogger.Error(task.errmsg);
                }
            }
        }
    }
}
