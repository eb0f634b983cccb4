/*
 * Generic base for Unity objects stored inside bundles; the concrete kinds for animation clips,
 * animators, audio clips and fonts follow at the end. Load or Read creates one async_operation per
 * asset. It gathers the owning bundle and its direct dependencies into a BundleCollection, pins
 * them with Lock, waits until they are available, then pulls the object by file name and stores it
 * as nativeAsset. Later callers share that operation until ReleaseAsset, UnloadIfNotUsed, Destory
 * or DestroyImmediate disposes it, which cancels the coroutine and releases the pinned bundles.
 * lifeMode only rises and gates ReleaseAsset.
 */
using JetBrains.Annotations;
using UnityEngine;
using pure.utils.task;

namespace pure.assetdb
{
    public abstract class UnityAsset<T> : AddressAsset, IReleasableAsset where T : Object
    {
        private async_operation _opt;

        private int _refcount;

        /// <summary>
        /// Uses Unity object truthiness, so it is false before loading finishes and after the
        /// native object is destroyed.
        /// </summary>
        public override bool available => nativeAsset;

        protected virtual bool shouldKeepAlive => false;

        [PublicAPI]
        public AssetLife lifeMode { get; private set; }

        /// <summary>
        /// lifeMode never decreases; a request with a lower life leaves the stronger mode in place.
        /// </summary>
        [PublicAPI]
        protected void SetLifeMode(AssetLife value)
        {
            if (value > lifeMode)
            {
                lifeMode = value;
            }
        }

        protected T nativeAsset { get; private set; }

        /// <summary>
        /// Returns the existing operation if there is one, even when Read started it, so the first
        /// call decides between the async and synchronous paths.
        /// </summary>
        public IAssetTask<T> Load(AssetLife life)
        {
            SetLifeMode(life);

            if (_opt == null)
            {
                _opt = new async_operation(this).Load();
            }

            return _opt;
        }

        public IAssetTask<T> Read(AssetLife life)
        {
            SetLifeMode(life);

            if (_opt == null)
            {
                _opt = new async_operation(this).Read();
            }

            return _opt;
        }

        public void Use()
        {
            ++_refcount;
        }

        /// <summary>
        /// Only adjusts the counter; UnloadIfNotUsed later decides whether anything is freed.
        /// </summary>
        public void Release()
        {
            --_refcount;
        }

        /// <summary>
        /// Disposing the operation releases its bundle references; nativeAsset is left as it is.
        /// </summary>
        private void release_opt()
        {
            if (_opt != null)
            {
                _opt.Dispose();
                _opt = null;
            }

            _refcount = 0;
        }

        /// <summary>
        /// Example: if lifeMode is higher than life, the call returns without releasing. An equal
        /// or higher life releases, unless shouldKeepAlive is true.
        /// </summary>
        public virtual void ReleaseAsset(AssetLife life)
        {
            if (life < lifeMode)
            {
                return;
            }

            if (shouldKeepAlive)
            {
                return;
            }

            release_opt();
        }

        public void UnloadIfNotUsed()
        {
            if (_refcount > 0) return;
            if (shouldKeepAlive) return;

            release_opt();
        }

        public override void Destory()
        {
            release_opt();
        }

        public void DestroyImmediate()
        {
            release_opt();
        }

        public override string ToString()
        {
            return $"{typeof(T).Name}: {file}";
        }

        /// <summary>
        /// Acts as the owner's task and progress source. Each instance runs at most one coroutine,
        /// chosen by whichever of Load or Read is called first.
        /// </summary>
        private class async_operation : IAssetTask<T>
        {
            // The owner
            private UnityAsset<T> _asset;

            // The coroutine
            private CoroutineTask _coroutine;

            T IAssetTask<T>.asset => _asset.nativeAsset;

            public bool isDone { get; private set; }

            public bool error { get; private set; }

            public float progress { get; private set; }

            public string errmsg { get; private set; }

            // The bundles
            private readonly BundleCollection _bundles = new BundleCollection();

            internal async_operation(UnityAsset<T> asset)
            {
                _asset = asset;
            }

            private void report_error()
            {
                // No need to report error
            }

            /// <summary>
            /// Unlock first drops any previously pinned set, so refilling never hits the locked-add
            /// exception. Lock then pins the owner's bundle and its dependencies for the life of
            /// the operation.
            /// </summary>
            private void prepare_load()
            {
                _bundles.Unlock();

                // Prepare the bundle by finding relative asset data items.
                _asset.FindRelativeBundleData(_bundles);

                // And lock the list.
                _bundles.Lock();
            }

            private System.Collections.IEnumerator load_process()
            {
                // The using block keeps the owner in the loading set for the whole coroutine,
                // including the early exits.
                using (new loading_lock(_asset))
                {
                    if (_asset.nativeAsset)
                    {
                        isDone = true;

                        yield break;
                    }

                    // The bundle the asset asked.
                    prepare_load();

                    // Choose asset bundles
                    // All bundle will be load at the same time,
                    // All the dependencies are contained.
                    var loader = _bundles.Load();

                    // Waiting for all bundle load.
                    while (!loader.isDone)
                    {
                        progress = loader.progress;

                        yield return null;
                    }

                    if (loader.error)
                    {
                        error = true;
                        isDone = true;
                        errmsg = loader.errmsg;

                        yield break;
                    }

                    // Loads by file name from the owning bundle asynchronously. The dependency
                    // bundles pinned above are already loaded at this point.
                    var req = _asset.GetNativeBundle().LoadAssetAsync<T>(_asset.file);

                    while (!req.isDone)
                    {
                        yield return null;
                    }

                    // isDone is set in the same step as error or nativeAsset, so a consumer sees
                    // completion and the result on the same frame.
                    isDone = true;
                    _coroutine = null;

                    var loaded = (T)req.asset;

                    if (!loaded)
                    {
                        report_error();

                        error = true;
                    }
                    else
                    {
                        _asset.nativeAsset = loaded;
                    }
                }
            }

            private System.Collections.IEnumerator read_process()
            {
                using (new loading_lock(_asset))
                {
                    if (_asset.nativeAsset)
                    {
                        isDone = true;

                        yield break;
                    }

                    // The bundle the asset asked.
                    prepare_load();

                    // Choose asset bundles
                    // All bundle will be load at the same time,
                    // All the dependencies are contained.
                    var task = _bundles.Read();

                    // Waiting for all bundle load.
                    while (!task.isDone)
                    {
                        progress = task.progress;
                        yield return null;
                    }

                    if (task.error)
                    {
                        error = true;
                        isDone = true;
                        errmsg = task.errmsg;

                        yield break;
                    }

                    isDone = true;
                    var bundle = _asset.GetNativeBundle();

                    T o = null;

                    // Unlike the async path, this checks for a missing native bundle and reports
                    // it as an error instead of loading from it.
                    if (bundle)
                    {
                        o = bundle.LoadAsset<T>(_asset.file);
                    }

                    if (!o)
                    {
                        report_error();

                        error = true;

                        yield break;
                    }

                    _asset.nativeAsset = o;
                }
            }

            private CoroutineTask read_task()
            {
                // CoroutineTask -> if complete the load action.
                return CoroutineTask.StartCoroutine(read_process());
            }

            internal async_operation Read()
            {
                if (_coroutine == null)
                {
                    _coroutine = read_task();
                }

                return this;
            }

            internal async_operation Load()
            {
                if (_coroutine == null)
                {
                    _coroutine = CoroutineTask.StartCoroutine(load_process());
                }

                return this;
            }

            /// <summary>
            /// Removes the owner from the loading set together with the cancellation, but only
            /// while a coroutine is referenced. load_process clears _coroutine when it completes,
            /// so disposing afterwards leaves the loading set alone.
            /// </summary>
            private void stop_coroutine()
            {
                if (_coroutine != null)
                {
                    _coroutine.Cancel();
                    _coroutine = null;

                    RemoveLoading(_asset);
                }
            }

            /// <summary>
            /// Cancels first, then releases the pinned bundles, which may unload any that nothing
            /// else is using.
            /// </summary>
            public void Dispose()
            {
                stop_coroutine();
                _bundles.Unlock();
            }
        }
    }

    public sealed class Asset_Animation : UnityAsset<AnimationClip>
    {
        public override AssetType type => AssetType.Animation;
    }

    public sealed class Asset_Animator : UnityAsset<Animator>
    {
        public override AssetType type => AssetType.Animator;
    }

    public sealed class Asset_Audio : UnityAsset<AudioClip>
    {
        public override AssetType type => AssetType.Audio;
    }

    public sealed class Asset_Font : UnityAsset<Font>
    {
        public override AssetType type => AssetType.Font;
    }
}
