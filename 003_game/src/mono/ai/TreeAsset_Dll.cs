/*
 * Components that load a tree from the file named by fileURL on first request, then tag it with
 * the source's file name and GameObject id.
 */
using game.ai;
using pure.assetdb;
using pure.database.tree;
using pure.refactor;
using pure.utils.fileTools;
using System;
using UnityEngine;
namespace game.mono.ai
{
    [DisallowMultipleComponent]
    public abstract class TreeAsset_Dll<T> : TreeSource<T> where T : TreeCore
    {
        [Asset("tree")] public string fileURL = string.Empty;

        private T _ctrl;
        [NonSerialized] private bool _loaded;
        
        public override T GetControl()
        {
            if (!_loaded)
            {
                try
                {
                    // If the lookup finds nothing, _ctrl is null and setting its key throws into
                    // the catch; _loaded stays false, so the next call tries again.
                    _ctrl = load_tree();
                    _ctrl.treeSourceKey = FileTools.GetFileName(fileURL);
                    _ctrl.treeSourceId = gameObjectInstanceId;
                    _loaded = true;
                }
                catch (Exception ex)
                {
                    Debug.LogError($"{name} \r\n{ex}", this);
                }
            }

            return _ctrl;
        }

        private T load_tree()
        {
            T result;
            // Only the file name part of fileURL is used as the lookup key.
            var file = FileTools.GetFileName(fileURL);
            TreeFileUtils.TryGet(file, out result);
            return result;
        }
    }

    public abstract class SceneActAsset_Dll : TreeAsset_Dll<game.ai.scenetree.SceneActRoot>
    {
    }
}
