/*
 * Provides an internal Render(Camera) hook for water that does no work.
 */
using UnityEngine;

namespace game.mono.isometric {
internal class IsoRenderMethod_Water : MonoBehaviour {
    internal void Render(Camera cam) { }
}
}
