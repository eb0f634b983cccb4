/*
 * Commits the new version after a Lua and .NET garbage collection. It records ctx.to as the
 * current version and writes it, writes ctx.nextDB under Persist storage with that version, then
 * makes ctx.nextDB the AssetDB instance.
 */
using pure.assetdb;
using pure.lua;
using pure.utils.fileTools;
using System;
using System.Collections;

namespace game.entry
{
    class AppRotate_Final : AppRotateTask
    {
        protected override IEnumerator Run()
        {
            yield return null;
            LuaManager.GC();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            final_step();
        }

        private void final_step()
        {
            GameHotConst.current = ctx.to;
            ctx.to.Write();
            ctx.nextDB.SetStorage(StoragePath.Persist).SetVersion(ctx.to).Write();
            AssetDB.SetInstance(ctx.nextDB);
        }
    }
}
