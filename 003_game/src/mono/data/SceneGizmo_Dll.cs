/*
 * Empty abstract MonoBehaviour base with no fields or behaviour of its own.
 */
using UnityEngine;

namespace game.mono.data
{
  public abstract class SceneGizmo_Dll : MonoBehaviour
  {
  }
}
