/*
 * Task that brings a set of bundles to the available state and tracks their completion. Load or
 * Read subscribes to each bundle still missing, starts it, and counts it in _total. on_loaded then
 * counts results until all succeed or one fails. Start is called on the shared loader only when
 * something was queued; otherwise the task finishes at once with progress 1. The counters are
 * never reset, so each instance tracks a single Load or Read call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using pure.net;
using pure.utils.task;

namespace pure.assetdb
{
    public class BundleCollectionLoader : ICoTask
    {
        private readonly ICollection<Asset_Bundle> _bundles;
        private readonly StringBuilder _errs = new StringBuilder();

        private int _total;
        private int _loaded;

        public bool isDone { get; private set; }

        public float progress { get; private set; }

        public bool error { get; private set; }

        public string errmsg => _errs.Length <= 0 ? string.Empty : _errs.ToString();

        public BundleCollectionLoader(ICollection<Asset_Bundle> c)
        {
            _bundles = c;
        }

        public BundleCollectionLoader Load()
        {
            foreach (var bundle in _bundles)
            {
                if (!bundle.available)
                {
                    bundle.AddListener(on_loaded);
                    bundle.Load();
                    ++_total;
                }
            }

            if (_total > 0)
            {
                AssetDB.loader.Start();
            }
            else
            {
                isDone = true;
                progress = 1;
            }

            return this;
        }

        /// <summary>
        /// Read tries to open local bundles synchronously. Remote bundles go to Load, and bundles
        /// already loading are only awaited. A local bundle that still has no native bundle after
        /// Read is retried with Load.
        /// </summary>
        public BundleCollectionLoader Read()
        {
            foreach (var bundle in _bundles)
            {
                if (!bundle.available)
                {
                    if (bundle.storge == AssetStorge.Remote)
                    {
                        bundle.AddListener(on_loaded);
                        bundle.Load();
                        ++_total;

                        continue;
                    }

                    if (bundle.loading)
                    {
                        bundle.AddListener(on_loaded);
                        ++_total;

                        continue;
                    }

                    bundle.Read();

                    if (!bundle.nativeBundle)
                    {
                        bundle.AddListener(on_loaded);
                        bundle.Load();

                        ++_total;
                    }
                }
            }

            if (_total > 0)
            {
                AssetDB.loader.Start();
            }
            else
            {
                isDone = true;
                progress = 1;
            }

            return this;
        }

        private void on_loaded(Asset_Bundle ab, LoadResult result)
        {
            ab.RemoveListener(on_loaded);

            switch (result)
            {
                case LoadResult.OK:

                    ++_loaded;
                    // Example: with _total 4, the third OK sets progress to 0.75, and the fourth
                    // sets isDone and progress to 1.
                    progress = _loaded / (float)_total;
                    if (_loaded >= _total)
                    {
                        isDone = true;
                        progress = 1;
                    }

                    break;

                // The first failure finishes the task. Bundles still pending keep their listener,
                // so their later results still update the counters and the error messages.
                case LoadResult.Error:

                    isDone = true;
                    error = true;
                    _errs.AppendFormat("{0} load fail\r\n", ab.filePath);

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }
    }
}
