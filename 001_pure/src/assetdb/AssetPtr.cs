/*
 * Serializable reference to an asset by file path and guid. It converts implicitly to its file
 * path.
 */
using System;

namespace pure.assetdb
{
    [Serializable]
    public class AssetPtr
    {
        public string file;
        public string guid;

        /// <summary>
        /// A null AssetPtr throws here, because v.file is read directly.
        /// </summary>
        public static implicit operator string(AssetPtr v)
        {
            return v.file;
        }
    }
}
