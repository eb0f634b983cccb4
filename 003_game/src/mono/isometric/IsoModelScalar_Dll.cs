/*
 * Declares an empty abstract MonoBehaviour base with no fields or members.
 */
using UnityEngine;

namespace game.mono.isometric {
public abstract class IsoModelScalar_Dll : MonoBehaviour {
}
}
