/*
 * Moves the app to a target version on a coroutine. Execute starts start(), which ends at once
 * when the target already equals GameHotConst.current. Otherwise it runs rotate() and then login()
 * in that order, stepping each enumerator once per frame. The whole run sits inside an EntryPrint
 * scope, so the monitor logs its start and its stop.
 */
using System.Collections;
using pure.assetdb;
using pure.utils.debug;
using pure.utils.json;
using pure.utils.task;

namespace game.entry
{
    public class AppEntryReloader : IEntryReloader, ITreeTask
    {
        /// <summary>
        /// Fixed at 0, so this reloader is the root of the monitor's log tree and the rotator is
        /// logged one level deeper.
        /// </summary>
        public int indent => 0;
        public VersionData to { get; set; }
        public JsonNode args { get; set; }


        public AppEntryReloader(in VersionData v, JsonNode a)
        {
            to = v;
            args = a;
        }
        

        public void Execute()
        {
            CoroutineTask.StartCoroutine(start());
        }

        IEnumerator start()
        {
            using(new EntryPrint(this))
            {
                if (to.version == GameHotConst.current.version) yield break;
                var s = rotate();
                while (s.MoveNext()) yield return null;
                s = login();
                while (s.MoveNext()) yield return null;
            }
        }

        IEnumerator rotate()
        {
            var r = new AppEntryRotator(to);
            r.indent = indent + 1;
            var s = r.Rotate();
            while (s.MoveNext()) yield return null;
            // On a failed rotation the message is logged and the coroutine then yields every frame
            // forever, so login() is never reached and the EntryPrint scope never closes.
            if (r.error)
            {
                GlobalLogger.Error(r.errmsg);
                while (true) yield return null;
            }
        }
        IEnumerator login()
        {
            var lo = new GameLogin();
            lo.reload = true;
            lo.args = args;
            var los = lo.Start();
            while (los.MoveNext()) yield return null;
            // A failed login is handled the same way: the message is logged and the coroutine
            // stays suspended for good.
            if (lo.error)
            {
                GlobalLogger.Error(lo.errmsg);
                while (true) yield return null;
            }
        }
    }
}
