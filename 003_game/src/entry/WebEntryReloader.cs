/*
 * Follows the same flow as the app reloader but rotates with WebEntryRotator. Execute starts
 * start() on a coroutine, which skips everything when the target version is already current.
 * Otherwise it rotates and then logs in, stepping each stage once per frame inside an EntryPrint
 * scope.
 */
using System.Collections;
using pure.assetdb;
using pure.utils.debug;
using pure.utils.json;
using pure.utils.task;

namespace game.entry
{
    public class WebEntryReloader:IEntryReloader,ITreeTask
    {
        public int indent => 0;

        public VersionData to { get; set; }
        public JsonNode args { get; set; }


        public WebEntryReloader(in VersionData v,JsonNode a)
        {
            to = v;
            args = a;
        }
        public void Execute()
        {
            CoroutineTask.StartCoroutine(start());
        }

        private IEnumerator start()
        {
            using (new EntryPrint(this))
            {
                // Equal versions end the coroutine at once, and the using scope still pops its
                // monitor step.
                if (to.version == GameHotConst.current.version) yield break;
                var s = rotate();
                while (s.MoveNext()) yield return null;
                s = login();
                while (s.MoveNext()) yield return null;
            }
        }

        private IEnumerator rotate()
        {
            var r = new WebEntryRotator(to);
            // The rotator logs one level below this reloader's root indent of 0.
            r.indent = indent + 1;
            var s = r.Rotate();
            while (s.MoveNext()) yield return null;
            if (r.error)
            {
                // On failure the message is logged and the coroutine then yields every frame
                // forever, so login never starts and the monitor step stays open.
                GlobalLogger.Error(r.errmsg);
                while (true) yield return null;
            }
        }
        private IEnumerator login()
        {
            var lo = new GameLogin();
            lo.reload = true;
            lo.args = args;
            var los = lo.Start();
            while (los.MoveNext()) yield return null;
            if (lo.error)
            {
                // A failed login is logged and then held the same way, suspended indefinitely.
                GlobalLogger.Error(lo.errmsg);
                while (true) yield return null;
            }
        }
    }
}
