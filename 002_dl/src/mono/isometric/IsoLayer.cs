/*
 * Creates each block as a new GameObject named row_col, such as 3_7, with MeshFilter, MeshRenderer
 * and IsoTile.
 */
using game.mono.isometric;
using UnityEngine;

namespace mono.isometric
{
    public sealed class IsoLayer : IsoLayer_Dll
    {
        protected override IsoTile_Dll CreateBlock(int row, int col)
        {
            return new GameObject($"{row}_{col}", typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<IsoTile>();
        }
    }
}
