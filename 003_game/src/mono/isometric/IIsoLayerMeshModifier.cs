/*
 * Hook that takes a mesh and returns the one to use.
 */
using UnityEngine;

namespace game.mono.isometric {
public interface IIsoLayerMeshModifier {
    Mesh ModifyMesh(Mesh mesh);
}
}
