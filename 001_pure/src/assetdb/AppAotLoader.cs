/*
 * Runs the startup sequence as a coroutine. It reads the local assembly version and record, then
 * runs AppAotTask steps in a fixed order, giving each step this loader as shared state through its
 * entity field. The steps pass results to each other only through the internal fields here. The
 * SDK, asset DB and config steps always run. Version and bar loading run only when hot loading is
 * supported, and the remote DB and assembly download run only when remoteHigh is set, after which
 * the record and remote version are written. Hotfix and metadata loading then run, and finally the
 * bar object is destroyed and its prefab released.
 */
using System.Collections;
using System.Collections.Generic;
using pure.native;
using pure.net;
using pure.ui;
using pure.utils.debug;
using pure.utils.json;
using UnityEngine;

namespace pure.assetdb
{
    public class AppAotLoader : IAotLoader
    {
        /*主要就是显示进度条*/
        #region 外部相关

        public AotLoaderSetting loaderBar { get; set; }
        public UpLoadHotfixMetaCallback metaUploader { internal get; set; }

        public GameObject root { get; set; }
        public string[] assemblies { internal get; set; }
        public string[] metadatas { internal get; set; }

        #endregion

        #region 流程相关

        /// <summary>
        /// Holds the id, hash and version of each downloaded assembly. AppAot_LoadAssembly updates
        /// it, and write_record saves it.
        /// </summary>
        public readonly AssemblyRecord asmRecord = new AssemblyRecord();

        internal VersionData   localVer;
        internal VersionData   remoteVer;
        /// <summary>
        /// When this is false, run_task stops after the version and bar steps, so no remote DB is
        /// fetched, no assembly is downloaded and no record is written.
        /// </summary>
        internal bool          remoteHigh;
        internal JsonNode      sdkInfo;
        /// <summary>
        /// Holds only the Hotfix sheet of the remote database, decoded by AppAot_LoadAssetDB.
        /// </summary>
        internal AssetDB       remoteDB;
        /// <summary>
        /// go and asset are filled by AppAot_LoadBar and released by cleanup.
        /// </summary>
        internal GameObject    go;
        internal Asset_Prefab  asset;
        /// <summary>
        /// This is the progress field found on the bar object. When no bar is loaded it stays null,
        /// and run_task then skips progress updates.
        /// </summary>
        internal IValueField<float> bar;

        public IEnumerator Start()
        {
            NativeManager.Start();
            // If the version file cannot be read, the version stored in streaming assets is used
            // instead.
            if (!localVer.Read(HotfixDll.asmVersionFile))
            {
                localVer.ReadStream();
            }

            asmRecord.Read(HotfixDll.asmRecordFile);

            // Each nested enumerator advances one step per frame, so the whole sequence stays on
            // the caller's single coroutine.
            IEnumerator it = run_task();
            while (it.MoveNext())
            {
                yield return null;
            }

            // The hotfix and metadata steps run whether or not anything was downloaded.
            it = run_task(new AppAotTask[] { new AppAot_LoadHotfix(), new AppAot_LoadHotMeta() });
            while (it.MoveNext())
            {
                yield return null;
            }

            cleanup();
        }


        // 收尾工作
        private void cleanup()
        {
            // Unity's bool check on go skips a bar object that was never created or was already
            // destroyed.
            if (go)
            {
                Object.DestroyImmediate(go);
            }

            if (asset != null)
            {
                asset.ReleaseAsset(AssetLife.SceneLife);
            }
        }

        /// <summary>
        /// Covers the steps before hotfix loading. Each early yield break still lets Start go on to
        /// the hotfix steps.
        /// </summary>
        private IEnumerator run_task()
        {
            IEnumerator it = run_task(new AppAotTask[]
                { new AppAot_Sdk(), new AppAot_InitAssetDB(), new AppAot_LoadConfig() });
            while (it.MoveNext())
            {
                yield return null;
            }

            if (!AssetUtils.isHotloadSupported)
            {
                yield break;
            }

            it = run_task(new AppAotTask[] { new AppAot_LoadVersion(), new AppAot_LoadBar() });
            while (it.MoveNext())
            {
                yield return null;
            }

            if (!remoteHigh)
            {
                yield break;
            }

            it = run_task(new AppAotTask[] { new AppAot_LoadAssetDB(), new AppAot_LoadAssembly() });
            while (it.MoveNext())
            {
                yield return null;
            }

            // Runs only after the downloads, so the record saved here already includes the entries
            // that AppAot_LoadAssembly added.
            write_record();
        }

        /// <summary>
        /// Runs the given tasks strictly in order. Before each task, BreakStep.Pause may hold the
        /// sequence. While a task runs, its progress is pushed to the bar every frame. A task that
        /// ends with error set is logged, and the coroutine then yields forever, so later tasks and
        /// cleanup never run.
        /// </summary>
        private IEnumerator run_task(IReadOnlyList<AppAotTask> tasks)
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                AppAotTask task = tasks[i];
                task.entity = this;

                IEnumerator it = BreakStep.Pause("Before " + task.GetType().Name);
                while (it.MoveNext())
                {
                    yield return null;
                }

                it = task.Start();
                while (it.MoveNext())
                {
                    if (bar != null)
                    {
                        bar.SetValue(task.progress);
                    }

                    yield return null;
                }

                if (task.error)
                {
                    GlobalLogger.Error(string.Format("{0} error: {1}", task, task.errmsg));
                    while (true)
                    {
                        yield return null;
                    }
                }
            }
        }

        private void write_record()
        {
            asmRecord.Write(HotfixDll.asmRecordFile);
            remoteVer.Write(HotfixDll.asmVersionFile);
        }

        #endregion
    }
}
