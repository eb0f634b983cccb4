/*
 * Hook that returns the material to use for an isometric tile.
 */
using UnityEngine;

namespace game.mono.isometric {
public interface IIsoLayerMaterialModifier {
    Material ModifyMaterial(IsoTile_Dll tile, Material material);
}
}
