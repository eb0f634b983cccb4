using UnityEngine;

namespace game.mono.screen {
/// <summary>
/// A renderer to outline and the number of its submeshes to draw.
/// </summary>
public struct OutlineIdentifier {
    public Renderer renderer;
    public int submesh;
}
}
