/*
 * Keeps one shared loader, created on first use from Lua, that counts the file assets in the
 * current AssetDB and downloads the ones still stored remotely. check rebuilds the counts only
 * when AssetDB.instance is a different object than last time. Start queues every remaining remote
 * asset, and each successful load updates the counts. When none remain, the counters snap to their
 * totals and the database is written on a worker thread. GetStatus reports counts and byte sizes
 * for progress display.
 */
using pure.assetdb;
using pure.lua;
using pure.net;
using pure.utils.debug;
using pure.utils.task;
using System.Collections.Generic;
using XLua;

namespace game.entry {
    [LuaCallCSharp]
    [LuaNameSpace]
    public class BackgroundLoader {
        static BackgroundLoader s_instance;
        readonly LoadQueue _queue = new LoadQueue(1);
        /// <summary>
        /// Remote file assets not yet loaded; filled by check and shrunk by each successful load.
        /// </summary>
        readonly HashSet<IFileAsset> _download = new HashSet<IFileAsset>();
        bool _running;
        int _cntTotal;
        int _cntLoaded;
        long _sizeTotal;
        long _sizeLoaded;
        AssetDB _db;

        [LuaNameSpace]
        public static void Start() {
            if(s_instance == null) s_instance = new BackgroundLoader();
            s_instance.internal_start();
        }
        [LuaNameSpace]
        public static void Stop() {
            if(s_instance != null) s_instance.interna_stop();
        }
        [LuaNameSpace]
        public static void GetStatus(out int cntTotal, out int cntLoad,out long sizeTotal,out long sizeLoaded) {
            if(s_instance == null) s_instance = new BackgroundLoader();
            s_instance.check();
            cntTotal = s_instance._cntTotal;
            cntLoad = s_instance._cntLoaded;
            sizeLoaded = s_instance._sizeLoaded;
            sizeTotal = s_instance._sizeTotal;
        }

        void check() {
            // Counts are rebuilt only for a new database instance, so repeated GetStatus calls
            // reuse them and download progress is kept between calls.
            if(_db == AssetDB.instance) return;
            _db = AssetDB.instance;
            _download.Clear();
            _cntTotal = 0;
            _cntLoaded = 0;
            _sizeTotal = 0;
            _sizeLoaded = 0;
            foreach(var tab in AssetFactory.fileAssetTables) {
                foreach(var asset in _db.Sheet(tab)) {
                    var fa = asset as IFileAsset;
                    if(fa != null) {
                        _cntTotal++;
                        _sizeTotal += fa.fileSize;
                        // Example: sizes 10, 20 and 30 with only the 20 remote give 3 and 60 in
                        // total, and 2 and 40 loaded.
                        if(fa.storge != AssetStorge.Remote) {
                            _cntLoaded++;
                            _sizeLoaded += fa.fileSize;
                        }
                        else {
                            _download.Add(fa);
                        }
                    }
                }
            }
        }
        BackgroundLoader() {
        }
        void internal_start() {
            if(_running) return;
            _running = true;
            check();
            foreach(var ass in _download) {
                var req = new Req_AssetFile(ass,_db);
                _queue.LoadAsset(req,on_asset_load);
            }
            _queue.Start();
        }
        
        void on_asset_load(Req_AssetFile req,LoadResult st) {
            // Failed requests are not counted and stay in _download, so a later Start retries
            // them.
            if(st == LoadResult.Error) return;
            _cntLoaded++;
            _sizeLoaded += req.fileSize;
            _download.Remove(req.asset);
            if(_download.Count > 0) return;
            // The last success forces the counters to their totals and saves the database off the
            // main thread.
            _sizeLoaded=_sizeTotal;
            _cntLoaded = _cntTotal;
            ThreadSystem.Run(save_db);
        }
        void save_db() {
            if(_db.streamLoaded == 0) return;
            // The flag is cleared before Write, so a second call with nothing new streamed does
            // not write again.
            _db.streamLoaded = 0;
            _db.Write();
        }
        void interna_stop() {

            if(!_running) return;
            _running = false;
            // Entries still in _download are kept, so the next Start queues them again against the
            // same database.
            _queue.ClearRequest();
        }
    }
}
