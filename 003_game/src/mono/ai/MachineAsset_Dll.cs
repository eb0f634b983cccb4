/*
 * Resolves a state-machine controller from a configured file on first request and caches the
 * result for every later call.
 */
using pure.assetdb;
using pure.refactor;
using pure.stateMachine.machine;
using pure.utils.debug;
using pure.utils.fileTools;
using UnityEngine;

namespace game.mono.ai
{
    [DisallowMultipleComponent]
    public abstract class MachineAsset_Dll : MachineSource
    {
        [Asset("machine")]public string fileURL = string.Empty;
        private CpxController _ctrl;
        [System.NonSerialized]
        private bool _loaded;

        protected void Awake()
        {
            _loaded = false;
        }

        public override CpxController GetControl()
        {
            if (!_loaded)
            {
                tryget(fileURL, out _ctrl);
                // The flag is set even when the lookup fails, so a missing file yields null on
                // later calls instead of retrying.
                _loaded = true;
            }
            return _ctrl;
        }

        private static void tryget(string file, out CpxController ctx)
        {
            MachineFileUtils.TryGet(file.GetFileName(), out  ctx);
        }
    }
}
