/*
 * Runs the web start sequence: config, system init and login in a GameTask_Sequence one indent
 * deeper, with no app rotation step. Each frame it steps the sequence inside an EntryPrint scope,
 * and a failure is only logged.
 */
using System.Collections;
using pure.utils.debug;

namespace game.entry
{
    public class WebEntryStarter:IEntryStart,ITreeTask
    {
        public int indent => 0;
        private static GameTask[] get_task()
        {
            return new GameTask[]
            {
                new BeginTask_LoadConfig(),
                new BeginTask_InitSystem(),
                new BeginTask_Login()
            };
        }

        public PreloadAsset logo;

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
