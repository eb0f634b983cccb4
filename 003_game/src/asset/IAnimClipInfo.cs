/*
 * Read-only accessors for a clip's name, integer key, file and its GetFollows list of AssetPtr.
 */
using System.Collections.Generic;
using pure.assetdb;

namespace game.asset
{
    public interface IAnimClipInfo
    {
        string GetClipName();
        int GetAnimKey();
        string GetFile();
        IList<AssetPtr> GetFollows();
    }
}
