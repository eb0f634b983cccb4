/*
 * Decides, for the new version, which file assets must be downloaded and which can be reused from
 * the local cache. Run decodes the new bundle.ver into an AssetDB, then makes one cache_unit per
 * file asset type except UnityAsset. It hands each unit to parse_table through ThreadSystem.Run,
 * which compares the new sheet with the matching sheet of AssetDB.instance. Meanwhile the
 * coroutine polls the units' counters to drive a phase-1 bar until every unit sets ok. It then
 * merges their lists into ctx.loadAssets and ctx.rotateAssets and stores the new database as
 * ctx.nextDB.
 */
using pure.assetdb;
using pure.net;
using pure.utils.fileTools;
using pure.utils.task;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace game.entry
{
    class AppRotate_CheckAsset : AppRotateTask
    {
        //
        // 读取生成目录下的 bundle.ver
        //
        private static pure.assetdb.AssetDB ReadDB(in pure.assetdb.VersionData vo)
        {
            string subDir = vo.directory;
            string ver_path = pure.assetdb.HotfixDll.cacheRoot + "/" + subDir + "/bundle.ver";
            if (!FileTools.ReadFile(ver_path, out var buf))
            {
                return null;
            }
            var db = new pure.assetdb.AssetDB();
            new pure.assetdb.AssetDBDecoder(db).Decode(buf);

            return db;
        }

        protected override IEnumerator Run()
        {
            var next_db = ReadDB(in ctx.to);
            // A missing or unreadable bundle.ver fails the step, and the version appears in the
            // message.
            if (next_db == null)
            {
                this.isDone = true;
                this.error = true;
                this.errmsg = string.Format("read adb [{0}] fail", ctx.to);
                yield break;
            }
            var units = new List<cache_unit>();
            foreach (AssetType i in AssetFactory.fileAssetTables)
            {
                if (i == AssetType.UnityAsset)
                {
                    continue;
                }
                var cache = new cache_unit
                {
                    type = i,
                    current = AssetDB.instance,
                    next = next_db
                };

                units.Add(cache);
                ThreadSystem.Run(parse_table, cache);
            }
            using (var bar = this.ctx.GetLuaBar("sub_2", "Bar_AbDownloadVideo").SetKeep(false).SetVersion(this.ctx.to).SetPhase(1))
            {
                while (true)
                {
                    // cntTotal starts at 1 so the ratio never divides by zero. For example, two
                    // units with sheet sizes 10 and 20 and 15 entries done give 15 / 31.
                    int cntComplete = 0,
                        cntTotal = 1,
                        cntDone = 0;
                    foreach (var x in units)
                    {
                        cntTotal += x.cntTotal;
                        cntDone += x.cntDone;
                        if (x.ok)
                        {
                            cntComplete++;
                        }
                    }
                    this.progress = (float)cntDone / cntTotal;
                    bar.SetProgress(cntDone, cntTotal);

                    // The loop leaves only when every unit has set ok, which parse_table does as
                    // its last statement. So the lists merged below are read after each unit's
                    // scan has finished.
                    if (cntComplete >= units.Count)
                    {
                        break;
                    }
                    yield return null;
                }
                yield return null;
            }

            this.isDone = true;

            var loads = new List<IFileAsset>();
            var rotates = new List<IFileAsset>();
            foreach (var x in units)
            {
                loads.AddRange(x.loads);
                rotates.AddRange(x.rotates);
            }
            ctx.loadAssets = loads;
            ctx.rotateAssets = rotates;
            ctx.nextDB = next_db;
        }

        // 检查是否可以复用本地缓存
        private static void parse_table(cache_unit cache)
        {
            var type = cache.type;
            // Compares the same asset type across the current database and the new one, matching
            // each new entry to the old one by id.
            AssetSheet currentSheet = cache.current.Sheet(type);
            AssetSheet nextSheet = cache.next.Sheet(type);

            cache.cntTotal = nextSheet.size;
            foreach (Asset asset in nextSheet)
            {
                // Entries that aren't file assets are counted in cntTotal but not in cntDone.
                if (!(asset is IFileAsset next))
                {
                    continue;
                }
                cache.cntDone++;

                // A cached copy counts as usable only when cacheRoot/<filePath>.<hashCode> exists
                // and its length equals the recorded fileSize.
                var fileInfo = new FileInfo(string.Format("{0}/{1}.{2}", HotfixDll.cacheRoot, next.filePath, next.hashCode));
                var fileOk = fileInfo.Exists && fileInfo.Length == next.fileSize;

                // 原资产?
                var origin = currentSheet.SelectOne<IFileAsset>(next.id);

                // skip
                if (cache.ignore(next, origin, fileOk))
                {
                    // Skipped entries go into neither list; ignore has already marked them
                    // Persist.
                    continue;
                }
                // A usable cached file is marked Persist and listed for rotation. Otherwise the
                // asset is queued for download, unless its storage is Stream, in which case it
                // lands in neither list.
                if (fileOk)
                {
                    // 复制
                    next.storge = AssetStorge.Persist;
                    cache.rotates.Add(next);
                }
                else if (next.storge != AssetStorge.Stream)
                {
                    cache.loads.Add(next);
                }
            }
            cache.ok = true;
        }

        /// <summary>
        /// Per-type work item shared between parse_table and the polling loop in Run. cntTotal
        /// starts at 1 until parse_table overwrites it with the sheet size.
        /// </summary>
        private class cache_unit
        {
            internal AssetType type;
            internal AssetDB current, next;
            internal int cntTotal = 1, cntDone;

            internal readonly List<IFileAsset> loads = new List<IFileAsset>();
            internal readonly List<IFileAsset> rotates = new List<IFileAsset>();
            internal bool ok;

            /// <summary>
            /// Returns true, skipping the asset, only when three things hold: an old entry exists
            /// with the same hashCode, the pair isn't "current database under Persist and new entry
            /// already Persist", and the cached file is usable. In that case it also sets the new
            /// entry's storge to Persist. Example: same hash, current storage not Persist, file
            /// present gives a skip. Same hash but file missing returns false, so the asset is
            /// queued for download.
            /// </summary>
            internal bool ignore(IFileAsset r, IFileAsset c, bool fileOk)
            {
                if (c == null)
                {
                    return false;
                }
                // 需要更新的
                if (c.hashCode != r.hashCode)
                {
                    return false;
                }
                // 目录切换内置目录
                if (current.storage == StoragePath.Persist && r.storge == AssetStorge.Persist)
                {
                    return false;
                }
                if (fileOk)
                {
                    r.storge = AssetStorge.Persist;
                }
                else
                {
                    return false;
                }
                return true;
            }
        }
    }
}
