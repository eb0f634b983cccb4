/*
 * Downloads every asset that CheckAsset queued in ctx.loadAssets, starting them all at once, and
 * waits for them under a download-phase bar. Loader callbacks update counters shared with the
 * polling loop through Interlocked. The step finishes when each asset has reported done, and fails
 * if any of them ended with an error.
 */
using pure.assetdb;
using pure.net;
using pure.utils.debug;
using System.Collections;
using System.Threading;

namespace game.entry
{
    class AppRotate_LoadAsset : AppRotateTask
    {
        protected override IEnumerator Run()
        {
            if (ctx.loadAssets.Count > 0)
            {
                this.load_asset();
                using (var bar = this.ctx.GetLuaBar("sub_2", "Bar_AbDownloadVideo").SetKeep(false).SetVersion(this.ctx.to).SetPhase((int)BarPhase.kDownload))
                {
                    // Failed loads still count toward _cntLoaded, so the loop ends even when some
                    // downloads fail. The bar shows bytes, while progress counts files.
                    while (this._cntLoaded < this._cntTotal)
                    {
                        this.progress = (float)_cntLoaded / _cntTotal;
                        bar.SetProgress(this._loadedBytes, _totalBytes);
                        yield return null;
                    }
                }
                if (this._cntError > 0)
                {
                    this.error = true;
                    this.errmsg = string.Format("some load bad ,loaded {0}, cnt_error:{1}, cnt_total:{2}", _cntLoaded, _cntError, _cntTotal);
                }
            }
            this.isDone = true;
        }

        private void load_asset()
        {
            var assets = ctx.loadAssets;
            if (assets.Count == 0)
            {
                return;
            }
            this._cntTotal = assets.Count;
            foreach (IFileAsset i in assets)
            {
                load_asset(i);
                _totalBytes += i.fileSize;
            }
        }

        private void load_asset(IFileAsset asset)
        {
            var req = new Req_File(asset);
            var loader = req.DirectLoader();
            // Each file gets its own direct loader with three retries.
            loader.SetThreadPolicy(LoadThreadPolicy.NonePooling);
            loader.RetryCount(3);
            loader.SetProgress((len, done) =>
            {
                // Bytes are added on every callback. The done flag marks the last callback of a
                // load, which increments _cntLoaded once whether the load succeeded or not.
                Interlocked.Add(ref _loadedBytes, len);
                if (!done)
                {
                    return;
                }
                Interlocked.Increment(ref _cntLoaded);
                if (loader.errno != 0)
                {
                    Interlocked.Increment(ref _cntError);
                    GlobalLogger.Error(asset.filePath + " load fail, " + loader.errmsg);
                    return;
                }
                // Only a successful download switches the asset to Persist storage.
                asset.storge = AssetStorge.Persist;
            });
            loader.Load();
        }

        private int _cntLoaded, _cntError, _cntTotal;
        private long _totalBytes, _loadedBytes;

        private enum BarPhase
        {
            /// <summary>
            /// Phase value passed to the bar; CheckAsset uses phase 1.
            /// </summary>
            kDownload = 2,
        }
    }
}
