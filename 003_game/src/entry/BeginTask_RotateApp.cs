/*
 * Decides at startup whether the app or web build must switch resource versions. Both tasks read
 * the saved current version. If it exists and equals the loaded AssetDB's version, they just
 * record it. Otherwise they run a rotator towards the saved version, or towards the database's own
 * version when none could be read.
 */
using pure.assetdb;
using pure.utils.debug;
using System.Collections;

namespace game.entry
{
    class BeginTask_RotateApp : GameTask
    {
        protected override IEnumerator Run()
        {
            VersionData cur = new VersionData();
            bool reset = false;
            // No saved version: fall back to the version of the current database and force a
            // rotation.
            if (!cur.ReadCurrent())
            {
                reset = true;
                cur = AssetDB.instance.version;
            }
            if (!reset && cur == AssetDB.instance.version)
            {
                // Versions match: record and rewrite the current version and skip rotation.
                GameHotConst.current = cur;
                cur.Write();

                yield break;
            }

            {
                var rot = new AppEntryRotator(cur)
                {
                    indent = indent + 1
                };
                for (IEnumerator e = rot.Rotate(); e.MoveNext();)
                {
                    yield return null;
                }
                if (rot.error)
                {
                    // A failed rotation is logged, and the task then yields forever, so the
                    // startup flow halts here.
                    GlobalLogger.Error(rot.errmsg);
                    for (; true; )
                    {
                        yield return null;
                    }
                }
            }
        }
    }

    class BeginTask_RotateWeb : GameTask
    {
        protected override IEnumerator Run()
        {
            VersionData cur = new VersionData();
            bool reset = false;
            if (!cur.ReadCurrent())
            {
                reset = true;
                cur = AssetDB.instance.version;
            }
            if (!reset && cur == AssetDB.instance.version)
            {
                // Unlike the app path, the matching version is recorded but not written back.
                GameHotConst.current = cur;

                yield break;
            }

            {
                var rot = new WebEntryRotator(cur)
                {
                    indent = indent + 1
                };
                for (IEnumerator e = rot.Rotate(); e.MoveNext();)
                {
                    yield return null;
                }
                if (rot.error)
                {
                    GlobalLogger.Error(rot.errmsg);
                    for (; true; )
                    {
                        yield return null;
                    }
                }
            }
        }
    }
}
