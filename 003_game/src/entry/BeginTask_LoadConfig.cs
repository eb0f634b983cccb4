/*
 * Fetches the remote config only when NativeManager.configInfo is still unset, stores it and lets
 * RemoteAssetSite parse it. A fetch error fails the task before AppMark.Start, which otherwise
 * always runs.
 */
using pure.native;
using pure.net;
using pure.utils.json;
using System.Collections;
using UnityEngine;

namespace game.entry
{
    class BeginTask_LoadConfig : GameTask
    {
        protected override IEnumerator Run()
        {
            if (NativeManager.configInfo == null)
            {
                var loader = new Loader_RemoteConfig
                {
                    indent = indent + 1
                };
                for (IEnumerator e = loader.Execute(); e.MoveNext();)
                    yield return null;
                if (loader.error)
                {
                    this.error = true;
                    this.errmsg = loader.errmsg;
                    yield break;
                }
                NativeManager.configInfo = loader.result;
                RemoteAssetSite.ParseConfigInfo(loader.result);
            }
            mark.AppMark.Start();
            yield break;
        }
    }
}
