/*
 * Chooses the asset database that becomes AssetDB.instance. The persistent copy is used when its
 * version is higher than the streaming one and it reads successfully; otherwise the streaming copy
 * is used.
 */
using System.Collections;
using UnityEngine;

namespace pure.assetdb
{
    internal class AppAot_InitAssetDB : AppAotTask
    {
        internal override IEnumerator Start()
        {
            IEnumerator it = BreakStep.Pause("first load db");
            while (it.MoveNext())
            {
                yield return null;
            }

            VersionData streamVer = new VersionData();
            VersionData currentVer = new VersionData();
            streamVer.ReadStream();
            currentVer.ReadCurrent();

            AssetDB db;
            // Because && is evaluated left to right, the persistent file is read only when its
            // version is newer.
            if (currentVer > streamVer && AssetDBReader.ReadCurrent(out db))
            {
                AssetDB.SetInstance(db);
                yield break;
            }

            if (AssetDBReader.ReadStream(out db))
            {
                AssetDB.SetInstance(db);
                yield break;
            }

            // If neither database can be read, the step logs and yields forever instead of setting
            // error, so the startup sequence stops here.
            Debug.LogError("init asset db fail");
            while (true)
            {
                yield return null;
            }
        }
    }
}
